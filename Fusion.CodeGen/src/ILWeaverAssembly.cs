/*
 * Holds one Cecil assembly under weaving, along with the state the weaver passes share: the
 * Modified flag and the Errors list. Every type property builds a new ILWeaverImportedType on each
 * get, importing the CLR type into the main module so the reference belongs to that module.
 * BaseDefinitions is left null, so member lookups walk the resolved hierarchy each time. The
 * Import overloads all go through MainModule.ImportReference. The host sets CecilAssembly and
 * Errors before calling Weave, and it calls Dispose in its finally block once the output has been
 * written.
 */
namespace Fusion.CodeGen {
  using System;
  using System.Collections.Generic;
  using Mono.Cecil;

  public class ILWeaverAssembly {
    /// <summary>
    /// Set by WeaveStruct and returned by Weave. Process writes new PE/PDB bytes only when Weave
    /// reports it true.
    /// </summary>
    public bool Modified;
    /// <summary>
    /// Must be non-null before weaving. Process logs each entry as an error after Weave returns,
    /// and any error drops the woven output.
    /// </summary>
    public List<string> Errors;

    public AssemblyDefinition CecilAssembly;

    /// <summary>
    /// An int is four bytes, which matches the four-bytes-per-word factor Weave uses for behaviour
    /// sizes.
    /// </summary>
    public ILWeaverImportedType WordSizedPrimitive { get => new ILWeaverImportedType { Assembly = this, ClrType = typeof(int), Reference = this.Import(typeof(int)) }; }
    public ILWeaverImportedType Void               { get => new ILWeaverImportedType { Assembly = this, ClrType = typeof(void), Reference = this.Import(typeof(void)) }; }
    public ILWeaverImportedType Object             { get => new ILWeaverImportedType { Assembly = this, ClrType = typeof(object), Reference = this.Import(typeof(object)) }; }
    public ILWeaverImportedType ValueType          { get => new ILWeaverImportedType { Assembly = this, ClrType = typeof(System.ValueType), Reference = this.Import(typeof(System.ValueType)) }; }
    public ILWeaverImportedType Float              { get => new ILWeaverImportedType { Assembly = this, ClrType = typeof(float), Reference = this.Import(typeof(float)) }; }
    public ILWeaverImportedType NetworkedObject    { get => new ILWeaverImportedType { Assembly = this, ClrType = typeof(Fusion.NetworkObject), Reference = this.Import(typeof(Fusion.NetworkObject)) }; }
    public ILWeaverImportedType Simulation         { get => new ILWeaverImportedType { Assembly = this, ClrType = typeof(Fusion.Simulation), Reference = this.Import(typeof(Fusion.Simulation)) }; }
    public ILWeaverImportedType SimulationMessage  { get => new ILWeaverImportedType { Assembly = this, ClrType = typeof(Fusion.SimulationMessage), Reference = this.Import(typeof(Fusion.SimulationMessage)) }; }
    public ILWeaverImportedType NetworkedBehaviour { get => new ILWeaverImportedType { Assembly = this, ClrType = typeof(Fusion.NetworkBehaviour), Reference = this.Import(typeof(Fusion.NetworkBehaviour)) }; }
    public ILWeaverImportedType SimulationBehaviour { get => new ILWeaverImportedType { Assembly = this, ClrType = typeof(Fusion.SimulationBehaviour), Reference = this.Import(typeof(Fusion.SimulationBehaviour)) }; }
    public ILWeaverImportedType NetworkId          { get => new ILWeaverImportedType { Assembly = this, ClrType = typeof(Fusion.NetworkId), Reference = this.Import(typeof(Fusion.NetworkId)) }; }
    public ILWeaverImportedType NetworkedBehaviourId { get => new ILWeaverImportedType { Assembly = this, ClrType = typeof(Fusion.NetworkBehaviourId), Reference = this.Import(typeof(Fusion.NetworkBehaviourId)) }; }
    public ILWeaverImportedType NetworkRunner       { get => new ILWeaverImportedType { Assembly = this, ClrType = typeof(Fusion.NetworkRunner), Reference = this.Import(typeof(Fusion.NetworkRunner)) }; }
    public ILWeaverImportedType ReadWriteUtils     { get => new ILWeaverImportedType { Assembly = this, ClrType = typeof(Fusion.ReadWriteUtils), Reference = this.Import(typeof(Fusion.ReadWriteUtils)) }; }
    public ILWeaverImportedType Native             { get => new ILWeaverImportedType { Assembly = this, ClrType = typeof(Fusion.Native), Reference = this.Import(typeof(Fusion.Native)) }; }
    public ILWeaverImportedType NetworkBehaviourUtils { get => new ILWeaverImportedType { Assembly = this, ClrType = typeof(Fusion.NetworkBehaviourUtils), Reference = this.Import(typeof(Fusion.NetworkBehaviourUtils)) }; }
    public ILWeaverImportedType RpcHeader          { get => new ILWeaverImportedType { Assembly = this, ClrType = typeof(Fusion.RpcHeader), Reference = this.Import(typeof(Fusion.RpcHeader)) }; }
    public ILWeaverImportedType RpcInfo          { get => new ILWeaverImportedType { Assembly = this, ClrType = typeof(Fusion.RpcInfo), Reference = this.Import(typeof(Fusion.RpcInfo)) }; }
    public ILWeaverImportedType RpcInvokeInfo     { get => new ILWeaverImportedType { Assembly = this, ClrType = typeof(Fusion.RpcInvokeInfo), Reference = this.Import(typeof(Fusion.RpcInvokeInfo)) }; }

    /// <summary>
    /// Every import targets the main module, so references created here can be used in that
    /// module's IL.
    /// </summary>
    public TypeReference Import(TypeReference type) => this.CecilAssembly.MainModule.ImportReference(type);
    public MethodReference Import(System.Reflection.MethodInfo method) => this.CecilAssembly.MainModule.ImportReference(method);
    public MethodReference Import(MethodReference method) => this.CecilAssembly.MainModule.ImportReference(method);
    public MethodReference Import(System.Reflection.ConstructorInfo method) => this.CecilAssembly.MainModule.ImportReference(method);
    public TypeReference Import(Type type) => this.CecilAssembly.MainModule.ImportReference(type);
      /// <summary>
      /// Process calls this in its finally block. Nothing taken from CecilAssembly should be used
      /// after Process returns.
      /// </summary>
      public void Dispose() {
      CecilAssembly.Dispose();
    }

    public TypeReference Import<T>() => this.Import(typeof(T));
  }
}
