/*
 * Compares IL instructions by opcode and by operand, treating two operands as equal when they are
 * the same object or share a type and ToString text.
 */
using System.Collections.Generic;
using Mono.Cecil.Cil;

namespace Fusion.CodeGen {
	
	internal class InstructionEqualityComparer : IEqualityComparer<Instruction> {
	  public bool Equals(Instruction x, Instruction y) {
	    if (x.OpCode != y.OpCode) {
	      return false;
	    }

	    if (ReferenceEquals(x.Operand, y.Operand) == false) {
	      if (x.Operand?.GetType() != y?.Operand.GetType()) {
	        return false;
	      }

	      // Two separately created references that print the same full name therefore compare
	      // equal.
	      if (x.Operand.ToString() != y.Operand.ToString()) {
	        return false;
	      }
	    }

	    return true;
	  }

	  public int GetHashCode(Instruction obj) {
	    // This hashes the opcode and the operand's ToString text, which Equals compares.
	    unchecked {
	      return obj.OpCode.GetHashCode() * 31 + (obj.Operand?.ToString()?.GetHashCode() ?? 0);
	    }
	  }
	}
}
