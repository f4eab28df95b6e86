/*
 * Extension helpers over Mono.Cecil used across the weaver. They cover member and attribute
 * lookup, often climbing the base-type chain; detection of auto-property backing fields; importing
 * methods and fields into a module from C# lambda expressions; building generic instances; and
 * copying instruction sequences from one method body into another. Lookups compare Cecil full
 * names or simple names rather than object identity.
 */
using Mono.Cecil;
using Mono.Cecil.Cil;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace Fusion.CodeGen {
  public static class MonoCecilExtensions {
    /// <summary>
    /// Builds a constructor that calls the base type's parameterless constructor on this, runs the
    /// initializers callback, and then returns. GetMethodOrThrow searches the base chain for a
    /// zero-argument .ctor and throws if none exists. The initializers run after the base call and
    /// must leave the stack empty.
    /// </summary>
    public static MethodDefinition AddDefaultConstructor(this TypeDefinition type, Action<ILProcessor> initializers = null) {
      MethodDefinition initializerCtor = null;

      var attributes = Mono.Cecil.MethodAttributes.SpecialName | Mono.Cecil.MethodAttributes.RTSpecialName;
      if (type.IsAbstract == false)
        attributes |= Mono.Cecil.MethodAttributes.Public;
      else
        attributes |= Mono.Cecil.MethodAttributes.Public;

      initializerCtor = new MethodDefinition(".ctor", attributes, type.Module.TypeSystem.Void);

      var il = initializerCtor.Body.GetILProcessor();
      il.Emit(OpCodes.Ldarg_0);
      il.Emit(OpCodes.Call, type.Module.ImportReference(type.BaseType.Resolve().GetMethodOrThrow(".ctor", 0)));
      initializers?.Invoke(il);
      il.Emit(OpCodes.Ret);
      type.Methods.Add(initializerCtor);
      return initializerCtor;
    }

    /// <summary>
    /// Returns default(T) when the attribute has fewer constructor arguments than index + 1.
    /// </summary>
    public static T GetAttributeArgument<T>(this CustomAttribute attr, int index) {
      TryGetAttributeArgument(attr, index, out T value);
      return value;
    }

    /// <summary>
    /// Visibility is not checked: any method with the name, and with the parameter count when one
    /// is given, qualifies.
    /// </summary>
    public static MethodDefinition GetMethodOrThrow(this TypeDefinition type, string methodName, int? argCount = null) {
      MethodDefinition result;
      if (type.TryGetMethod(methodName, out result, argCount)) {
        return result;
      }

      throw new InvalidOperationException($"No public {methodName} method found in {type.Name}");
    }

    /// <summary>
    /// Scans type and then each resolved base type, returning the first method in declaration order
    /// that has the name and, if argCount is set, that parameter count. An override in a derived
    /// type is therefore found before the base declaration, and with argCount null, overloads are
    /// not told apart.
    /// </summary>
    public static bool TryGetMethod(this TypeDefinition type, string methodName, out MethodDefinition method, int? argCount = null) { 
      do {
        foreach (var m in type.Methods) {
          if (m.Name != methodName)
            continue;

          if(argCount.HasValue && m.Parameters.Count != argCount)
            continue;

          method = m;
          return true;
        }

        type = type.BaseType?.Resolve();
      } while (type != null);

      method = null;
      return false;
    }

    public static bool HasAttribute<T>(this Mono.Cecil.ICustomAttributeProvider type) where T : Attribute {
      CustomAttribute _;
      return type.TryGetAttribute<T>(out _);
    }

    /// <summary>
    /// Looks for the &lt;Name&gt;k__BackingField field in the declaring type and then only in its
    /// direct base; backing fields further up are not found.
    /// </summary>
    public static bool TryGetBackingField(this PropertyDefinition property, out FieldDefinition field) {
      var declaringType = property.DeclaringType;

      field = declaringType.Fields.FirstOrDefault(x => x.Name == $"<{property.Name}>k__BackingField");
      if (field != null) {
        return true;
      }

      if (declaringType.BaseType != null) {
        field = declaringType.BaseType.Resolve().Fields.FirstOrDefault(x => x.Name == $"<{property.Name}>k__BackingField");
        if (field != null) {
          return true;
        }
      }

      return false;
    }

    /// <summary>
    /// Matches the backing-field pattern &lt;Name&gt;k__BackingField without allocating. It checks
    /// the leading '&lt;' and the 16-character suffix "&gt;k__BackingField" by position, then
    /// compares the middle with property names in this type and its base types. For
    /// "&lt;Hp&gt;k__BackingField" (19 chars), the name length is 19 - 17 = 2 and "Hp" matches; 18
    /// is the shortest valid length, giving a one-character name.
    /// </summary>
    public static bool IsBackingField(this FieldDefinition field, out PropertyDefinition property) {
      string name;
      if (field.Name == null || field.Name.Length < 18
       || (field.Name[0] == '<') == false
       || (field.Name[field.Name.Length - 16] == '>') == false
       || (field.Name[field.Name.Length - 15] == 'k') == false
       || (field.Name[field.Name.Length - 14] == '_') == false
       || (field.Name[field.Name.Length - 13] == '_') == false
       || (field.Name[field.Name.Length - 12] == 'B') == false
       || (field.Name[field.Name.Length - 11] == 'a') == false
       || (field.Name[field.Name.Length - 10] == 'c') == false
       || (field.Name[field.Name.Length - 9]  == 'k') == false
       || (field.Name[field.Name.Length - 8]  == 'i') == false
       || (field.Name[field.Name.Length - 7]  == 'n') == false
       || (field.Name[field.Name.Length - 6]  == 'g') == false
       || (field.Name[field.Name.Length - 5]  == 'F') == false
       || (field.Name[field.Name.Length - 4]  == 'i') == false
       || (field.Name[field.Name.Length - 3]  == 'e') == false
       || (field.Name[field.Name.Length - 2]  == 'l') == false
       || (field.Name[field.Name.Length - 1]  == 'd') == false) {
        property = null;
        return false;
      }

      var declaringType = field.DeclaringType;
      var length = field.Name.Length - 17;

      do {
        foreach (var p in declaringType.Properties) {
          name = p.Name;
          if (name != null && name.Length == length && (field.Name[1] == name[0]) && string.Compare(field.Name, 2, name, 1, length - 1) == 0) {
            property = p;
            return true;
          }
        }
        declaringType = declaringType.BaseType?.Resolve();
      }
      while (declaringType != null);

      property = null;
      return false;
    }

    /// <summary>
    /// Reports an enum's underlying type through valueType, read from the enum's special-name
    /// instance field, for example int for an enum declared without a base type. Primitives and
    /// non-enums return false, with valueType set to the type itself.
    /// </summary>
    public static bool IsEnumType(this TypeReference type, out TypeReference valueType) {
      if (type.IsPrimitive) {
        valueType = type;
        return false;
      }
      var typeDef = type.Resolve();
      if (typeDef.IsEnum) {
        var field = typeDef.Fields.First(x => x.IsSpecialName);
        valueType = type.Module.ImportReference(field.FieldType);
        return true;
      }
      else {
        valueType = type;
        return false;
      }
    }

    /// <summary>
    /// Reads the length from constructor argument 1 of a FixedBufferAttribute found on the resolved
    /// type or its bases; without the attribute, size is 0.
    /// </summary>
    public static bool IsFixedBuffer(this TypeReference type, out int size) {
      var typeDef = type.Resolve();
      CustomAttribute attr;
      if (typeDef.TryGetAttribute<FixedBufferAttribute>(out attr)) {
        size = attr.GetAttributeArgument<int>(1);
        return true;
      } else {
        size = 0;
        return false;
      }
    }

    /// <summary>
    /// For a type definition, searches its own attributes and then each base type's, starting one
    /// level up when the type is an interface, abstract, or neither class nor value type. The depth
    /// counter throws on the sixth type visited, so a hierarchy deeper than five levels fails even
    /// without a loop. Other providers check only their own attributes. A match needs the full name
    /// to equal GetCecilTypeName's name for T, so derived attribute types do not count.
    /// </summary>
    public static bool TryGetAttribute<T>(this Mono.Cecil.ICustomAttributeProvider type, out CustomAttribute attribute) where T : Attribute {
      var typeReference = type as TypeDefinition;
      if (typeReference != null) {
        typeReference = typeReference.Resolve();
        var td = typeReference;
        if ((td.IsInterface || td.IsAbstract || (!td.IsClass && !td.IsValueType)) && typeReference.BaseType != null) {
          typeReference = typeReference.BaseType.Resolve();
        }
        var depth = 0;
        while (typeReference != null) {
          if (depth++ > 4) throw new InvalidOperationException($"Possible infinite hierarchy loop detected on {type}");

          var td2 = typeReference.Resolve();
          for (int i = 0; i < td2.CustomAttributes.Count; ++i) {
            attribute = td2.CustomAttributes[i];
            if (attribute.AttributeType.FullName == TypeHelpers.GetCecilTypeName<T>()) {
              return true;
            }
          }
          typeReference = typeReference.BaseType?.Resolve();
        }
      }
      else {
        for (int i = 0; i < type.CustomAttributes.Count; ++i) {
          attribute = type.CustomAttributes[i];
          if (attribute.AttributeType.FullName == TypeHelpers.GetCecilTypeName<T>()) {
            return true;
          }
        }
      }

      attribute = null;
      return false;
    }

    /// <summary>
    /// The (T) cast unboxes the stored value, so T must be its exact type: an int argument read as
    /// long throws InvalidCastException. An index past the end yields defaultValue and false.
    /// </summary>
    public static bool TryGetAttributeArgument<T>(this CustomAttribute attr, int index, out T value, T defaultValue = default(T)) {
      if (attr.ConstructorArguments.Count > index) {
        value = (T)attr.ConstructorArguments[index].Value;
        return true;
      }
      else {
        value = defaultValue;
        return false;
      }
    }

    /// <summary>
    /// CustomAttributeNamedArgument is a struct, so FirstOrDefault returns one with a null Name
    /// when no property matches, and the Name comparison detects that.
    /// </summary>
    public static bool TryGetAttributeProperty<T>(this CustomAttribute attr, string name, out T value, T defaultValue = default(T)) {
      var prop = attr.Properties.FirstOrDefault(x => x.Name == name);
      if (prop.Name == name) {
        value = (T)prop.Argument.Value;
        return true;
      }
      else {
        value = defaultValue;
        return false;
      }
    }

    /// <summary>
    /// Searches only type's own constructors, not base types, for one whose parameter types match
    /// by full name and whose out flags agree position by position; the first match wins.
    /// </summary>
    public static bool TryGetMatchingConstructor(this TypeDefinition type, MethodDefinition constructor,
        out MethodDefinition matchingConstructor) {
      matchingConstructor = null;

      foreach (var m in type.Methods
          .Where(m => m.IsConstructor && m.Parameters.Count == constructor.Parameters.Count)) {

        var matches = true;
        for (int i = 0; i < constructor.Parameters.Count; ++i) {
          if (m.Parameters[i].ParameterType.FullName != constructor.Parameters[i].ParameterType.FullName
              || m.Parameters[i].IsOut != constructor.Parameters[i].IsOut) {
            matches = false;
            break;
          }
        }

        if (matches) {
          matchingConstructor = m;
          return true;
        }
      }

      return false;
    }

    /// <summary>
    /// Matches the whole parameter list by type full name and out flag while climbing base types.
    /// ref and out parameters share the same by-reference type name, so the IsOut check is what
    /// separates them.
    /// </summary>
    public static bool TryGetMethod(this TypeDefinition type, string methodName,
        IList<ParameterDefinition> parameters, out MethodDefinition method) {

      do {
        foreach (var m in type.Methods.Where(m => m.Name == methodName && m.Parameters.Count == parameters.Count)) {

          var matches = true;
          for (int i = 0; i < parameters.Count; ++i) {
            if (m.Parameters[i].ParameterType.FullName != parameters[i].ParameterType.FullName
                || m.Parameters[i].IsOut != parameters[i].IsOut) {
              matches = false;
              break;
            }
          }

          if (matches) {
            method = m;
            return true;
          }
        }

        type = type.BaseType?.Resolve();
      } while (type != null);

      method = null;
      return false;
    }

    /// <summary>
    /// The copy has the same type but is not added to any body; the caller must add it.
    /// </summary>
    public static VariableDefinition Clone(this VariableDefinition variable) {
      return new VariableDefinition(variable.VariableType);
    }

    /// <summary>
    /// Copies only the opcode and operand, so operands that point at instructions or locals still
    /// point into the source until CloneAndFixUp remaps them.
    /// </summary>
    public static Instruction Clone(this Instruction instruction) {
      var result = Instruction.Create(OpCodes.Nop);
      result.OpCode = instruction.OpCode;
      result.Operand = instruction.Operand;
      return result;
    }

    /// <summary>
    /// Copies instructions and locals taken from one method so they can be placed into targetBody,
    /// though neither array is added to it here. Each operand that names one of the given locals,
    /// or one of the given instructions, is redirected to the matching copy by array index.
    /// localVariables must be in the source body's order, because operand-free forms such as
    /// ldloc.2 are resolved by their position in that array.
    /// </summary>
    public static (Instruction[], VariableDefinition[]) CloneAndFixUp(Mono.Cecil.Cil.MethodBody targetBody, Instruction[] instructions, VariableDefinition[] localVariables) {
      var newLocalVariables = localVariables.Select(x => x.Clone()).ToArray();
      var newInstructions = instructions.Select(x => x.Clone()).ToArray();

      for (int i = 0; i < newInstructions.Length; ++i) {
        var instr = newInstructions[i];
        var opCode = instr.OpCode;
        var local = instr.Operand as VariableDefinition;

        // Short local opcodes become the general ldloc, stloc and ldloca forms because the copies
        // may sit at other indexes in targetBody. The rewrite applies only when the local is found
        // below, so ldloc.2 with fewer than three locals is left unchanged.
        switch (instr.OpCode.Code) {
          case Code.Ldloc_0: opCode = OpCodes.Ldloc; local = localVariables.ElementAtOrDefault(0); break;
          case Code.Ldloc_1: opCode = OpCodes.Ldloc; local = localVariables.ElementAtOrDefault(1); break;
          case Code.Ldloc_2: opCode = OpCodes.Ldloc; local = localVariables.ElementAtOrDefault(2); break;
          case Code.Ldloc_3: opCode = OpCodes.Ldloc; local = localVariables.ElementAtOrDefault(3); break;
          case Code.Ldloc_S: opCode = OpCodes.Ldloc; break;
          case Code.Ldloca_S: opCode = OpCodes.Ldloca; break;
          case Code.Stloc_0: opCode = OpCodes.Stloc; local = localVariables.ElementAtOrDefault(0); break;
          case Code.Stloc_1: opCode = OpCodes.Stloc; local = localVariables.ElementAtOrDefault(1); break;
          case Code.Stloc_2: opCode = OpCodes.Stloc; local = localVariables.ElementAtOrDefault(2); break;
          case Code.Stloc_3: opCode = OpCodes.Stloc; local = localVariables.ElementAtOrDefault(3); break;
          case Code.Stloc_S: opCode = OpCodes.Stloc; break;
        }

        if (local != null) {
          var localIndex = System.Array.IndexOf(localVariables, local);
          if (localIndex >= 0) {
            instr.OpCode = opCode;
            instr.Operand = newLocalVariables[localIndex];
          }
        }

        // Only single-instruction operands are redirected; targets outside the copied range keep
        // pointing at the original instruction.
        if (instr.Operand is Instruction target) {
          var targetIndex = System.Array.IndexOf(instructions, target);
          if (targetIndex >= 0) {
            instr.Operand = newInstructions[targetIndex];
          }
        }

        // A field access directly after ldarg.0 is rebound to the same-named field of targetBody's
        // type: ldarg.0; ldfld Source::_count becomes a load of the target type's _count. With
        // anything in between, as in ldarg.0; ldc.i4.1; stfld, the original field is kept.
        if (i > 0 && newInstructions[i - 1].OpCode == OpCodes.Ldarg_0 && instr.Operand is FieldReference field) {
          var targetField = targetBody.Method.DeclaringType.Fields.FirstOrDefault(x => x.Name == field.Name);
          if (targetField != null) {
            instr.Operand = targetField;
          }
        }
      }

      return (newInstructions, newLocalVariables);
    }

    /// <summary>
    /// Writes Cecil's non-public position field through reflection; if that field is not found,
    /// GetField returns null and SetValue throws.
    /// </summary>
    public static void SetPosition(this GenericParameter parameter, int position) {
      var fieldInfo = typeof(GenericParameter).GetField("position", BindingFlags.Instance | BindingFlags.NonPublic);
      fieldInfo.SetValue(parameter, position);
    }

    /// <summary>
    /// Missing positions are filled by appending one parameter, so asking beyond Count gives a
    /// parameter at position Count, not at the position asked for.
    /// </summary>
    public static TypeReference GetGenericParameter(this TypeReference provider, int position) {
      if (position < provider.GenericParameters.Count)
        return provider.GenericParameters[position];

      var result = new GenericParameter(provider);
      provider.GenericParameters.Add(result);
      return result;
    }

    /// <summary>
    /// The lambda body may be a property access, a method call or a constructor call, all handled
    /// by the shared private ImportMethod.
    /// </summary>
    public static MethodReference ImportGetter<T, TResult>(this ModuleDefinition module, Expression<Func<T, TResult>> methodExpression, TypeReference genericParameterProvider = null) {
      return ImportMethod(module, methodExpression.Body, genericParameterProvider);
    }

    /// <summary>
    /// The body must access a field: a property access passes the node-type check but fails the
    /// FieldInfo cast. A non-null genericParameterProvider is imported and passed to CloneAsMember.
    /// </summary>
    public static FieldReference ImportField<T, TResult>(this ModuleDefinition module, Expression<Func<T, TResult>> fieldExpression, TypeReference genericParameterProvider = null) {
      if (fieldExpression.Body.NodeType != ExpressionType.MemberAccess) {
        throw new ArgumentException("FieldInfo Lambda expression body should be MemberAccessExpression");
      }

      var me = (MemberExpression)fieldExpression.Body;
      var fi = (FieldInfo)me.Member;
      var field = module.ImportReference(fi);

      if (genericParameterProvider != null) {
        field = field.CloneAsMember(module.ImportReference(genericParameterProvider));
      }
      return field;
    }

    /// <summary>
    /// Casts the body straight to NewExpression, so only constructor lambdas such as () =&gt; new
    /// Foo(0) are accepted; any other body throws InvalidCastException.
    /// </summary>
    public static MethodReference ImportMethod<TResult>(this ModuleDefinition module, Expression<Func<TResult>> methodExpression, TypeReference genericParameterProvider = null) {
      var me = (NewExpression)methodExpression.Body;
      var mi = me.Constructor;
      var method = module.ImportReference(mi);

      if (genericParameterProvider != null) {
        method = method.CloneAsMember(module.ImportReference(genericParameterProvider));
      }
      return method;
    }

    public static MethodReference ImportMethod<T, TResult>(this ModuleDefinition module, Expression<Func<T, TResult>> methodExpression, TypeReference genericParameterProvider = null) {
      return ImportMethod(module, methodExpression.Body, genericParameterProvider);
    }

    public static MethodReference ImportMethod<T>(this ModuleDefinition module, Expression<Action<T>> methodExpression, TypeReference genericParameterProvider = null) {
      return ImportMethod(module, methodExpression.Body, genericParameterProvider);
    }

    public static TypeReference ImportType<T>(this ModuleDefinition module) {
      return module.ImportReference(typeof(T));
    }

    /// <summary>
    /// Appends the arguments in order; their count is not checked against self's generic
    /// parameters.
    /// </summary>
    public static TypeReference MakeGenericInstance(this TypeReference self, params TypeReference[] arguments) {
      var instance = new GenericInstanceType(self);

      foreach (var argument in arguments) {
        instance.GenericArguments.Add(argument);
      }

      return instance;
    }

    /// <summary>
    /// Rebinds self to the closed declaring type, copying the name, return type, calling convention
    /// and parameter types unchanged. Parameters typed with the declaring type's generic parameters
    /// therefore stay open and resolve against the instance: List&lt;T&gt;.Add with Int32 yields
    /// List&lt;int&gt;::Add(!0). Parameter names are not copied, and generic method parameters are
    /// recreated by name only.
    /// </summary>
    public static MethodReference MakeGenericInstance(this MethodReference self, params TypeReference[] arguments) {
      var reference = new MethodReference(self.Name, self.ReturnType, self.DeclaringType.MakeGenericInstance(arguments));
      reference.HasThis = self.HasThis;
      reference.ExplicitThis = self.ExplicitThis;
      reference.CallingConvention = self.CallingConvention;

      foreach (var parameter in self.Parameters)
        reference.Parameters.Add(new ParameterDefinition(parameter.ParameterType));

      foreach (var generic_parameter in self.GenericParameters)
        reference.GenericParameters.Add(new GenericParameter(generic_parameter.Name, reference));

      return reference;
    }

    /// <summary>
    /// A same-named generic parameter resolves to itself. For a generic instance, the argument
    /// whose declared parameter has gp's name is taken, skipping arguments that are still open. For
    /// context Pair&lt;int, T&gt;, where Pair declares A and B, gp A resolves to int, while gp B is
    /// skipped and returns false.
    /// </summary>
    public static bool TryResolve(this GenericParameter gp, TypeReference context, out TypeReference typeReference) {
      typeReference = null;
      var gp2 = context as GenericParameter;
      if (gp2 != null && gp2.Name == gp.Name) {
        typeReference = context;
        return true;
      }

      var git = context as GenericInstanceType;
      if (git != null) {
        var parameters = git.ElementType.GenericParameters;
        for (int i = 0; i < git.GenericArguments.Count && i < parameters.Count; ++i) {
          if (git.GenericArguments[i] is GenericParameter) {
            // can't tell what the GenericParameter gp would resolve to
            continue;
          }

          if (parameters[i].Name == gp.Name) {
            typeReference = git.GenericArguments[i];
          }
        }
      }

      return typeReference != null;
    }

    /// <summary>
    /// Handles three body shapes. A call imports the called method, a new expression imports the
    /// constructor, and a property access imports its public getter, so x =&gt; x.Count imports
    /// get_Count. A field access or any other node throws ArgumentException, and each result goes
    /// through CloneAsMember when genericParameterProvider is set.
    /// </summary>
    private static MethodReference ImportMethod(ModuleDefinition module, Expression expression, TypeReference genericParameterProvider) {
      var expressionType = expression.NodeType;

      if (expressionType == ExpressionType.Call) {
        var me = (MethodCallExpression)expression;
        var mi = me.Method;

        var method = module.ImportReference(mi);

        if (genericParameterProvider != null) {
          method = method.CloneAsMember(module.ImportReference(genericParameterProvider));
        }
        return method;
      }

      if (expressionType == ExpressionType.New) {
        var me = (NewExpression)expression;
        var mi = me.Constructor;

        var method = module.ImportReference(mi);

        if (genericParameterProvider != null) {
          method = method.CloneAsMember(module.ImportReference(genericParameterProvider));
        }
        return method;
      }

      if (expressionType == ExpressionType.MemberAccess) {
        var me = (MemberExpression)expression;
        var pi = me.Member as PropertyInfo;

        if (pi == null) {
          throw new ArgumentException("PropertyInfo Lambda expression body should be MemberAccessExpression");
        }

        var method = module.ImportReference(pi.GetGetMethod());

        if (genericParameterProvider != null) {
          method = method.CloneAsMember(module.ImportReference(genericParameterProvider));
        }
        return method;
      }

      throw new ArgumentException("Expression '" + expression + "' is not supported");
    }
  }
}
