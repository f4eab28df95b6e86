/*
 * Contract with an integer Order and a prefab-source method that takes its context by readonly
 * reference.
 */
namespace Fusion.Editor {
  public interface INetworkAssetSourceFactory {
    int Order { get; }
    INetworkPrefabSource TryCreatePrefabSource(in NetworkAssetSourceFactoryContext context);
  }
}
