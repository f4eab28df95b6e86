/*
 * Carry state for a tea delivery, with events for spilling and delivering it.
 */
using System;

namespace JALMENIA.Core.Quest {
    public interface ICarryService {
        bool IsCarrying { get; }
        event Action OnTeaSpilled;
        event Action OnTeaDelivered;

        void StartCarry();
        void SpillTea();
        void DeliverTea();
    }
}
