/*
 * Treats instructions as equal only when they are the same object, so two with the same opcode and
 * operand stay distinct keys.
 */
using System.Collections.Generic;
using Mono.Cecil.Cil;

namespace Fusion.CodeGen
{
    internal class InstructionEqualityComparer : IEqualityComparer<Instruction> {
        public bool Equals(Instruction x, Instruction y) {
            return x == y;
        }

        public int GetHashCode(Instruction obj) {
            return obj.GetHashCode();
        }
    }
}
