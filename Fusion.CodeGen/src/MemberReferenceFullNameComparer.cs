/*
 * Treats two Cecil member references as equal when their full names match, so separately created
 * references to one member collapse into one key.
 */
using System.Collections.Generic;
using Mono.Cecil;

namespace Fusion.CodeGen {
  class MemberReferenceFullNameComparer : IEqualityComparer<MemberReference> {
    bool IEqualityComparer<MemberReference>.Equals(MemberReference x, MemberReference y) {
      return x.FullName.Equals(y.FullName);
    }

    int IEqualityComparer<MemberReference>.GetHashCode(MemberReference obj) {
      return obj.FullName.GetHashCode();
    }
  }
}
