/*
 * Declares the delegate that loads a global scriptable object for a given type.
 */
using System;
using System.Collections.Concurrent;

namespace Fusion {

  public delegate FusionGlobalScriptableObjectLoadResult FusionGlobalScriptableObjectLoadDelegate(Type type);
}
