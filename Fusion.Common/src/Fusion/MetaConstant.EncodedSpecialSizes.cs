/*
 * Defines a run of field-less readonly structs, one for each whole size from 88 through 214.
 * Explicit layout fixes each struct's byte count, and that count is the struct's only content.
 * Each struct also reports the same count through ExpectedSize from IMetaConstant, so the number
 * exists twice: once as the runtime size of the type and once as a value code can read. Because
 * the size lives in the type itself, passing one of these as a type argument carries a fixed byte
 * width into generic code without any runtime field. The structs share no state and need no call
 * order, and they are identical apart from their number.
 */
namespace Fusion {
	using System.Runtime.InteropServices;

	/// <summary>
	/// Explicit layout with a Size and no fields makes the runtime reserve exactly that many bytes
	/// for the type, here 88, instead of the one-byte size a plain field-less struct gets. The type
	/// exposes no member that reads or writes those bytes; they exist only as space.
	/// </summary>
	[StructLayout(LayoutKind.Explicit, Size = 88)]
	public readonly struct MetaConstant88 : IMetaConstant {
		/// <summary>
		/// Returns a literal rather than measuring the type, so it must be kept equal to the Size
		/// in the attribute above by hand. If only one of the two is edited, the property and the
		/// real size of the struct disagree with no compile error. It reads no instance state, so
		/// it gives the same answer on a default value as on any other.
		/// </summary>
		public int ExpectedSize => 88;
	}

	/// <summary>
	/// Sizes step by exactly one byte from struct to struct, so an odd width such as 89 is as
	/// available as an even one. With no fields there is nothing that demands a wider alignment,
	/// and the attribute alone decides the width.
	/// </summary>
	[StructLayout(LayoutKind.Explicit, Size = 89)]
	public readonly struct MetaConstant89 : IMetaConstant {
		/// <summary>
		/// A bad pairing, such as Size = 89 with ExpectedSize =&gt; 88, still compiles and only
		/// shows up when something compares the two numbers.
		/// </summary>
		public int ExpectedSize => 89;
	}

	[StructLayout(LayoutKind.Explicit, Size = 90)]
	public readonly struct MetaConstant90 : IMetaConstant {
		public int ExpectedSize => 90;
	}

	[StructLayout(LayoutKind.Explicit, Size = 91)]
	public readonly struct MetaConstant91 : IMetaConstant {
		public int ExpectedSize => 91;
	}

	[StructLayout(LayoutKind.Explicit, Size = 92)]
	public readonly struct MetaConstant92 : IMetaConstant {
		public int ExpectedSize => 92;
	}

	[StructLayout(LayoutKind.Explicit, Size = 93)]
	public readonly struct MetaConstant93 : IMetaConstant {
		public int ExpectedSize => 93;
	}

	[StructLayout(LayoutKind.Explicit, Size = 94)]
	public readonly struct MetaConstant94 : IMetaConstant {
		public int ExpectedSize => 94;
	}

	[StructLayout(LayoutKind.Explicit, Size = 95)]
	public readonly struct MetaConstant95 : IMetaConstant {
		public int ExpectedSize => 95;
	}

	/// <summary>
	/// None of these types holds a reference, so each is an unmanaged type in the C# sense and can
	/// be used with sizeof, stackalloc and pointers in an unsafe context. For example, stackalloc
	/// of four MetaConstant96 values reserves 4 × 96 = 384 bytes.
	/// </summary>
	[StructLayout(LayoutKind.Explicit, Size = 96)]
	public readonly struct MetaConstant96 : IMetaConstant {
		public int ExpectedSize => 96;
	}

	[StructLayout(LayoutKind.Explicit, Size = 97)]
	public readonly struct MetaConstant97 : IMetaConstant {
		public int ExpectedSize => 97;
	}

	[StructLayout(LayoutKind.Explicit, Size = 98)]
	public readonly struct MetaConstant98 : IMetaConstant {
		public int ExpectedSize => 98;
	}

	[StructLayout(LayoutKind.Explicit, Size = 99)]
	public readonly struct MetaConstant99 : IMetaConstant {
		public int ExpectedSize => 99;
	}

	/// <summary>
	/// With no fields, the readonly modifier costs nothing. It lets the compiler skip defensive
	/// copies when the value is passed by in reference or read from a readonly field.
	/// </summary>
	[StructLayout(LayoutKind.Explicit, Size = 100)]
	public readonly struct MetaConstant100 : IMetaConstant {
		/// <summary>
		/// Calling ExpectedSize on a value held as object or as IMetaConstant boxes the struct
		/// first. Calling it on a type parameter constrained to IMetaConstant dispatches directly
		/// on the struct with no allocation.
		/// </summary>
		public int ExpectedSize => 100;
	}

	[StructLayout(LayoutKind.Explicit, Size = 101)]
	public readonly struct MetaConstant101 : IMetaConstant {
		public int ExpectedSize => 101;
	}

	[StructLayout(LayoutKind.Explicit, Size = 102)]
	public readonly struct MetaConstant102 : IMetaConstant {
		public int ExpectedSize => 102;
	}

	[StructLayout(LayoutKind.Explicit, Size = 103)]
	public readonly struct MetaConstant103 : IMetaConstant {
		public int ExpectedSize => 103;
	}

	[StructLayout(LayoutKind.Explicit, Size = 104)]
	public readonly struct MetaConstant104 : IMetaConstant {
		public int ExpectedSize => 104;
	}

	[StructLayout(LayoutKind.Explicit, Size = 105)]
	public readonly struct MetaConstant105 : IMetaConstant {
		public int ExpectedSize => 105;
	}

	[StructLayout(LayoutKind.Explicit, Size = 106)]
	public readonly struct MetaConstant106 : IMetaConstant {
		public int ExpectedSize => 106;
	}

	[StructLayout(LayoutKind.Explicit, Size = 107)]
	public readonly struct MetaConstant107 : IMetaConstant {
		public int ExpectedSize => 107;
	}

	[StructLayout(LayoutKind.Explicit, Size = 108)]
	public readonly struct MetaConstant108 : IMetaConstant {
		public int ExpectedSize => 108;
	}

	[StructLayout(LayoutKind.Explicit, Size = 109)]
	public readonly struct MetaConstant109 : IMetaConstant {
		public int ExpectedSize => 109;
	}

	[StructLayout(LayoutKind.Explicit, Size = 110)]
	public readonly struct MetaConstant110 : IMetaConstant {
		public int ExpectedSize => 110;
	}

	[StructLayout(LayoutKind.Explicit, Size = 111)]
	public readonly struct MetaConstant111 : IMetaConstant {
		public int ExpectedSize => 111;
	}

	/// <summary>
	/// A value made by default or new() is 112 zeroed bytes; with no constructor and no fields, the
	/// struct offers no other way to create one.
	/// </summary>
	[StructLayout(LayoutKind.Explicit, Size = 112)]
	public readonly struct MetaConstant112 : IMetaConstant {
		public int ExpectedSize => 112;
	}

	[StructLayout(LayoutKind.Explicit, Size = 113)]
	public readonly struct MetaConstant113 : IMetaConstant {
		public int ExpectedSize => 113;
	}

	[StructLayout(LayoutKind.Explicit, Size = 114)]
	public readonly struct MetaConstant114 : IMetaConstant {
		public int ExpectedSize => 114;
	}

	[StructLayout(LayoutKind.Explicit, Size = 115)]
	public readonly struct MetaConstant115 : IMetaConstant {
		public int ExpectedSize => 115;
	}

	[StructLayout(LayoutKind.Explicit, Size = 116)]
	public readonly struct MetaConstant116 : IMetaConstant {
		public int ExpectedSize => 116;
	}

	[StructLayout(LayoutKind.Explicit, Size = 117)]
	public readonly struct MetaConstant117 : IMetaConstant {
		public int ExpectedSize => 117;
	}

	[StructLayout(LayoutKind.Explicit, Size = 118)]
	public readonly struct MetaConstant118 : IMetaConstant {
		public int ExpectedSize => 118;
	}

	[StructLayout(LayoutKind.Explicit, Size = 119)]
	public readonly struct MetaConstant119 : IMetaConstant {
		public int ExpectedSize => 119;
	}

	[StructLayout(LayoutKind.Explicit, Size = 120)]
	public readonly struct MetaConstant120 : IMetaConstant {
		public int ExpectedSize => 120;
	}

	[StructLayout(LayoutKind.Explicit, Size = 121)]
	public readonly struct MetaConstant121 : IMetaConstant {
		public int ExpectedSize => 121;
	}

	[StructLayout(LayoutKind.Explicit, Size = 122)]
	public readonly struct MetaConstant122 : IMetaConstant {
		public int ExpectedSize => 122;
	}

	[StructLayout(LayoutKind.Explicit, Size = 123)]
	public readonly struct MetaConstant123 : IMetaConstant {
		public int ExpectedSize => 123;
	}

	[StructLayout(LayoutKind.Explicit, Size = 124)]
	public readonly struct MetaConstant124 : IMetaConstant {
		public int ExpectedSize => 124;
	}

	[StructLayout(LayoutKind.Explicit, Size = 125)]
	public readonly struct MetaConstant125 : IMetaConstant {
		public int ExpectedSize => 125;
	}

	[StructLayout(LayoutKind.Explicit, Size = 126)]
	public readonly struct MetaConstant126 : IMetaConstant {
		public int ExpectedSize => 126;
	}

	[StructLayout(LayoutKind.Explicit, Size = 127)]
	public readonly struct MetaConstant127 : IMetaConstant {
		public int ExpectedSize => 127;
	}

	/// <summary>
	/// A type argument picks a width at compile time. Generic code over an IMetaConstant struct
	/// gets 128 from MetaConstant128 and 129 from MetaConstant129, with no branch deciding between
	/// them.
	/// </summary>
	[StructLayout(LayoutKind.Explicit, Size = 128)]
	public readonly struct MetaConstant128 : IMetaConstant {
		/// <summary>
		/// When the property and attribute agree, sizeof(MetaConstant128) and new
		/// MetaConstant128().ExpectedSize both evaluate to 128, which gives a quick check after
		/// editing any entry.
		/// </summary>
		public int ExpectedSize => 128;
	}

	[StructLayout(LayoutKind.Explicit, Size = 129)]
	public readonly struct MetaConstant129 : IMetaConstant {
		public int ExpectedSize => 129;
	}

	[StructLayout(LayoutKind.Explicit, Size = 130)]
	public readonly struct MetaConstant130 : IMetaConstant {
		public int ExpectedSize => 130;
	}

	[StructLayout(LayoutKind.Explicit, Size = 131)]
	public readonly struct MetaConstant131 : IMetaConstant {
		public int ExpectedSize => 131;
	}

	[StructLayout(LayoutKind.Explicit, Size = 132)]
	public readonly struct MetaConstant132 : IMetaConstant {
		public int ExpectedSize => 132;
	}

	[StructLayout(LayoutKind.Explicit, Size = 133)]
	public readonly struct MetaConstant133 : IMetaConstant {
		public int ExpectedSize => 133;
	}

	[StructLayout(LayoutKind.Explicit, Size = 134)]
	public readonly struct MetaConstant134 : IMetaConstant {
		public int ExpectedSize => 134;
	}

	[StructLayout(LayoutKind.Explicit, Size = 135)]
	public readonly struct MetaConstant135 : IMetaConstant {
		public int ExpectedSize => 135;
	}

	/// <summary>
	/// The name suffix and the two numbers inside each struct are three copies of one value. Only
	/// the attribute changes memory layout, only the property is readable at runtime, and the name
	/// is what callers write.
	/// </summary>
	[StructLayout(LayoutKind.Explicit, Size = 136)]
	public readonly struct MetaConstant136 : IMetaConstant {
		public int ExpectedSize => 136;
	}

	[StructLayout(LayoutKind.Explicit, Size = 137)]
	public readonly struct MetaConstant137 : IMetaConstant {
		public int ExpectedSize => 137;
	}

	[StructLayout(LayoutKind.Explicit, Size = 138)]
	public readonly struct MetaConstant138 : IMetaConstant {
		public int ExpectedSize => 138;
	}

	[StructLayout(LayoutKind.Explicit, Size = 139)]
	public readonly struct MetaConstant139 : IMetaConstant {
		public int ExpectedSize => 139;
	}

	[StructLayout(LayoutKind.Explicit, Size = 140)]
	public readonly struct MetaConstant140 : IMetaConstant {
		public int ExpectedSize => 140;
	}

	[StructLayout(LayoutKind.Explicit, Size = 141)]
	public readonly struct MetaConstant141 : IMetaConstant {
		public int ExpectedSize => 141;
	}

	[StructLayout(LayoutKind.Explicit, Size = 142)]
	public readonly struct MetaConstant142 : IMetaConstant {
		public int ExpectedSize => 142;
	}

	[StructLayout(LayoutKind.Explicit, Size = 143)]
	public readonly struct MetaConstant143 : IMetaConstant {
		public int ExpectedSize => 143;
	}

	[StructLayout(LayoutKind.Explicit, Size = 144)]
	public readonly struct MetaConstant144 : IMetaConstant {
		public int ExpectedSize => 144;
	}

	[StructLayout(LayoutKind.Explicit, Size = 145)]
	public readonly struct MetaConstant145 : IMetaConstant {
		public int ExpectedSize => 145;
	}

	[StructLayout(LayoutKind.Explicit, Size = 146)]
	public readonly struct MetaConstant146 : IMetaConstant {
		public int ExpectedSize => 146;
	}

	/// <summary>
	/// Copying one of these copies its full declared width: assigning a MetaConstant147 moves 147
	/// bytes even though no field is named. The larger sizes near the end of the run therefore
	/// carry a real cost when passed by value.
	/// </summary>
	[StructLayout(LayoutKind.Explicit, Size = 147)]
	public readonly struct MetaConstant147 : IMetaConstant {
		public int ExpectedSize => 147;
	}

	[StructLayout(LayoutKind.Explicit, Size = 148)]
	public readonly struct MetaConstant148 : IMetaConstant {
		public int ExpectedSize => 148;
	}

	[StructLayout(LayoutKind.Explicit, Size = 149)]
	public readonly struct MetaConstant149 : IMetaConstant {
		public int ExpectedSize => 149;
	}

	[StructLayout(LayoutKind.Explicit, Size = 150)]
	public readonly struct MetaConstant150 : IMetaConstant {
		public int ExpectedSize => 150;
	}

	[StructLayout(LayoutKind.Explicit, Size = 151)]
	public readonly struct MetaConstant151 : IMetaConstant {
		public int ExpectedSize => 151;
	}

	[StructLayout(LayoutKind.Explicit, Size = 152)]
	public readonly struct MetaConstant152 : IMetaConstant {
		public int ExpectedSize => 152;
	}

	[StructLayout(LayoutKind.Explicit, Size = 153)]
	public readonly struct MetaConstant153 : IMetaConstant {
		public int ExpectedSize => 153;
	}

	[StructLayout(LayoutKind.Explicit, Size = 154)]
	public readonly struct MetaConstant154 : IMetaConstant {
		public int ExpectedSize => 154;
	}

	[StructLayout(LayoutKind.Explicit, Size = 155)]
	public readonly struct MetaConstant155 : IMetaConstant {
		public int ExpectedSize => 155;
	}

	[StructLayout(LayoutKind.Explicit, Size = 156)]
	public readonly struct MetaConstant156 : IMetaConstant {
		public int ExpectedSize => 156;
	}

	[StructLayout(LayoutKind.Explicit, Size = 157)]
	public readonly struct MetaConstant157 : IMetaConstant {
		public int ExpectedSize => 157;
	}

	[StructLayout(LayoutKind.Explicit, Size = 158)]
	public readonly struct MetaConstant158 : IMetaConstant {
		public int ExpectedSize => 158;
	}

	[StructLayout(LayoutKind.Explicit, Size = 159)]
	public readonly struct MetaConstant159 : IMetaConstant {
		public int ExpectedSize => 159;
	}

	[StructLayout(LayoutKind.Explicit, Size = 160)]
	public readonly struct MetaConstant160 : IMetaConstant {
		public int ExpectedSize => 160;
	}

	[StructLayout(LayoutKind.Explicit, Size = 161)]
	public readonly struct MetaConstant161 : IMetaConstant {
		public int ExpectedSize => 161;
	}

	[StructLayout(LayoutKind.Explicit, Size = 162)]
	public readonly struct MetaConstant162 : IMetaConstant {
		public int ExpectedSize => 162;
	}

	[StructLayout(LayoutKind.Explicit, Size = 163)]
	public readonly struct MetaConstant163 : IMetaConstant {
		public int ExpectedSize => 163;
	}

	[StructLayout(LayoutKind.Explicit, Size = 164)]
	public readonly struct MetaConstant164 : IMetaConstant {
		public int ExpectedSize => 164;
	}

	[StructLayout(LayoutKind.Explicit, Size = 165)]
	public readonly struct MetaConstant165 : IMetaConstant {
		public int ExpectedSize => 165;
	}

	[StructLayout(LayoutKind.Explicit, Size = 166)]
	public readonly struct MetaConstant166 : IMetaConstant {
		public int ExpectedSize => 166;
	}

	/// <summary>
	/// No struct refers to another, so entries can be reordered within the file without effect. A
	/// size missing from the run simply means no type exists for that width.
	/// </summary>
	[StructLayout(LayoutKind.Explicit, Size = 167)]
	public readonly struct MetaConstant167 : IMetaConstant {
		public int ExpectedSize => 167;
	}

	[StructLayout(LayoutKind.Explicit, Size = 168)]
	public readonly struct MetaConstant168 : IMetaConstant {
		public int ExpectedSize => 168;
	}

	[StructLayout(LayoutKind.Explicit, Size = 169)]
	public readonly struct MetaConstant169 : IMetaConstant {
		public int ExpectedSize => 169;
	}

	[StructLayout(LayoutKind.Explicit, Size = 170)]
	public readonly struct MetaConstant170 : IMetaConstant {
		public int ExpectedSize => 170;
	}

	[StructLayout(LayoutKind.Explicit, Size = 171)]
	public readonly struct MetaConstant171 : IMetaConstant {
		public int ExpectedSize => 171;
	}

	[StructLayout(LayoutKind.Explicit, Size = 172)]
	public readonly struct MetaConstant172 : IMetaConstant {
		public int ExpectedSize => 172;
	}

	[StructLayout(LayoutKind.Explicit, Size = 173)]
	public readonly struct MetaConstant173 : IMetaConstant {
		public int ExpectedSize => 173;
	}

	[StructLayout(LayoutKind.Explicit, Size = 174)]
	public readonly struct MetaConstant174 : IMetaConstant {
		public int ExpectedSize => 174;
	}

	/// <summary>
	/// Marshal.SizeOf on these types also reports the attribute's Size, since interop honors an
	/// explicit layout's Size as well.
	/// </summary>
	[StructLayout(LayoutKind.Explicit, Size = 175)]
	public readonly struct MetaConstant175 : IMetaConstant {
		public int ExpectedSize => 175;
	}

	[StructLayout(LayoutKind.Explicit, Size = 176)]
	public readonly struct MetaConstant176 : IMetaConstant {
		public int ExpectedSize => 176;
	}

	[StructLayout(LayoutKind.Explicit, Size = 177)]
	public readonly struct MetaConstant177 : IMetaConstant {
		public int ExpectedSize => 177;
	}

	[StructLayout(LayoutKind.Explicit, Size = 178)]
	public readonly struct MetaConstant178 : IMetaConstant {
		public int ExpectedSize => 178;
	}

	[StructLayout(LayoutKind.Explicit, Size = 179)]
	public readonly struct MetaConstant179 : IMetaConstant {
		public int ExpectedSize => 179;
	}

	[StructLayout(LayoutKind.Explicit, Size = 180)]
	public readonly struct MetaConstant180 : IMetaConstant {
		public int ExpectedSize => 180;
	}

	[StructLayout(LayoutKind.Explicit, Size = 181)]
	public readonly struct MetaConstant181 : IMetaConstant {
		public int ExpectedSize => 181;
	}

	[StructLayout(LayoutKind.Explicit, Size = 182)]
	public readonly struct MetaConstant182 : IMetaConstant {
		public int ExpectedSize => 182;
	}

	[StructLayout(LayoutKind.Explicit, Size = 183)]
	public readonly struct MetaConstant183 : IMetaConstant {
		public int ExpectedSize => 183;
	}

	[StructLayout(LayoutKind.Explicit, Size = 184)]
	public readonly struct MetaConstant184 : IMetaConstant {
		public int ExpectedSize => 184;
	}

	[StructLayout(LayoutKind.Explicit, Size = 185)]
	public readonly struct MetaConstant185 : IMetaConstant {
		public int ExpectedSize => 185;
	}

	[StructLayout(LayoutKind.Explicit, Size = 186)]
	public readonly struct MetaConstant186 : IMetaConstant {
		public int ExpectedSize => 186;
	}

	/// <summary>
	/// Arrays of these types place elements back to back at the declared width. For example,
	/// element 2 of a MetaConstant187 array starts 2 × 187 = 374 bytes after element 0.
	/// </summary>
	[StructLayout(LayoutKind.Explicit, Size = 187)]
	public readonly struct MetaConstant187 : IMetaConstant {
		public int ExpectedSize => 187;
	}

	[StructLayout(LayoutKind.Explicit, Size = 188)]
	public readonly struct MetaConstant188 : IMetaConstant {
		public int ExpectedSize => 188;
	}

	[StructLayout(LayoutKind.Explicit, Size = 189)]
	public readonly struct MetaConstant189 : IMetaConstant {
		public int ExpectedSize => 189;
	}

	[StructLayout(LayoutKind.Explicit, Size = 190)]
	public readonly struct MetaConstant190 : IMetaConstant {
		public int ExpectedSize => 190;
	}

	[StructLayout(LayoutKind.Explicit, Size = 191)]
	public readonly struct MetaConstant191 : IMetaConstant {
		public int ExpectedSize => 191;
	}

	[StructLayout(LayoutKind.Explicit, Size = 192)]
	public readonly struct MetaConstant192 : IMetaConstant {
		public int ExpectedSize => 192;
	}

	[StructLayout(LayoutKind.Explicit, Size = 193)]
	public readonly struct MetaConstant193 : IMetaConstant {
		public int ExpectedSize => 193;
	}

	[StructLayout(LayoutKind.Explicit, Size = 194)]
	public readonly struct MetaConstant194 : IMetaConstant {
		public int ExpectedSize => 194;
	}

	[StructLayout(LayoutKind.Explicit, Size = 195)]
	public readonly struct MetaConstant195 : IMetaConstant {
		public int ExpectedSize => 195;
	}

	[StructLayout(LayoutKind.Explicit, Size = 196)]
	public readonly struct MetaConstant196 : IMetaConstant {
		public int ExpectedSize => 196;
	}

	[StructLayout(LayoutKind.Explicit, Size = 197)]
	public readonly struct MetaConstant197 : IMetaConstant {
		public int ExpectedSize => 197;
	}

	[StructLayout(LayoutKind.Explicit, Size = 198)]
	public readonly struct MetaConstant198 : IMetaConstant {
		public int ExpectedSize => 198;
	}

	[StructLayout(LayoutKind.Explicit, Size = 199)]
	public readonly struct MetaConstant199 : IMetaConstant {
		public int ExpectedSize => 199;
	}

	/// <summary>
	/// ExpectedSize is an expression-bodied property returning a constant, so it compiles to a
	/// method returning 200. It has no backing field and adds nothing to the 200 bytes.
	/// </summary>
	[StructLayout(LayoutKind.Explicit, Size = 200)]
	public readonly struct MetaConstant200 : IMetaConstant {
		public int ExpectedSize => 200;
	}

	[StructLayout(LayoutKind.Explicit, Size = 201)]
	public readonly struct MetaConstant201 : IMetaConstant {
		public int ExpectedSize => 201;
	}

	[StructLayout(LayoutKind.Explicit, Size = 202)]
	public readonly struct MetaConstant202 : IMetaConstant {
		public int ExpectedSize => 202;
	}

	[StructLayout(LayoutKind.Explicit, Size = 203)]
	public readonly struct MetaConstant203 : IMetaConstant {
		public int ExpectedSize => 203;
	}

	[StructLayout(LayoutKind.Explicit, Size = 204)]
	public readonly struct MetaConstant204 : IMetaConstant {
		public int ExpectedSize => 204;
	}

	[StructLayout(LayoutKind.Explicit, Size = 205)]
	public readonly struct MetaConstant205 : IMetaConstant {
		public int ExpectedSize => 205;
	}

	[StructLayout(LayoutKind.Explicit, Size = 206)]
	public readonly struct MetaConstant206 : IMetaConstant {
		public int ExpectedSize => 206;
	}

	[StructLayout(LayoutKind.Explicit, Size = 207)]
	public readonly struct MetaConstant207 : IMetaConstant {
		public int ExpectedSize => 207;
	}

	[StructLayout(LayoutKind.Explicit, Size = 208)]
	public readonly struct MetaConstant208 : IMetaConstant {
		public int ExpectedSize => 208;
	}

	/// <summary>
	/// Implementing IMetaConstant is what lets these types be passed where that interface is
	/// required. Dropping it from one entry would remove that width from any such use while leaving
	/// its layout unchanged.
	/// </summary>
	[StructLayout(LayoutKind.Explicit, Size = 209)]
	public readonly struct MetaConstant209 : IMetaConstant {
		public int ExpectedSize => 209;
	}

	[StructLayout(LayoutKind.Explicit, Size = 210)]
	public readonly struct MetaConstant210 : IMetaConstant {
		public int ExpectedSize => 210;
	}

	[StructLayout(LayoutKind.Explicit, Size = 211)]
	public readonly struct MetaConstant211 : IMetaConstant {
		public int ExpectedSize => 211;
	}

	[StructLayout(LayoutKind.Explicit, Size = 212)]
	public readonly struct MetaConstant212 : IMetaConstant {
		public int ExpectedSize => 212;
	}

	[StructLayout(LayoutKind.Explicit, Size = 213)]
	public readonly struct MetaConstant213 : IMetaConstant {
		public int ExpectedSize => 213;
	}

	/// <summary>
	/// The run ends at 214. A wider size needs a new struct written the same way, with the new
	/// number in both the attribute and ExpectedSize.
	/// </summary>
	[StructLayout(LayoutKind.Explicit, Size = 214)]
	public readonly struct MetaConstant214 : IMetaConstant {
		public int ExpectedSize => 214;
	}
}
