/*
 * One static field per type argument T, shared by all code using that T.
 */
namespace Fusion.CodeGen {
  public static class TmpVariable<T> {
    public static T variable;
  }
}
