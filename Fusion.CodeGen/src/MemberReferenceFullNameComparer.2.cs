using System.Collections.Generic;
using Mono.Cecil;

namespace Fusion.CodeGen {
	
	/// <summary>
	/// Compares members by full name, so references read from different modules count as equal when
	/// their names match.
	/// </summary>
	internal class MemberReferenceFullNameComparer : IEqualityComparer<MemberReference> {
	  bool IEqualityComparer<MemberReference>.Equals(MemberReference x, MemberReference y) {
	    if (ReferenceEquals(x, y)) {
	      return true;
	    }

	    if (x == null || y == null) {
	      return false;
	    }

	    return GetFullName(x).Equals(GetFullName(y));
	  }

	  int IEqualityComparer<MemberReference>.GetHashCode(MemberReference obj) {
	    if (obj == null) {
	      return 0;
	    }

	    return GetFullName(obj).GetHashCode();
	  }

	  private string GetFullName(MemberReference member) {
	    // A generic parameter's FullName is only its name, such as "T", so the declaring type is
	    // appended to keep parameters of different types apart. DeclaringType is null for method
	    // generic parameters, so the declaring method is appended for those instead.
	    if (member is TypeReference type && type.IsGenericParameter) {
	      return type.FullName + " of " + GetFullName((MemberReference)type.DeclaringType ?? ((GenericParameter)type).DeclaringMethod);
	    }

	    return member.FullName;
	  }
	}
}
