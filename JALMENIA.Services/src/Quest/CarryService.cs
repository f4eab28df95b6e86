using System;
using JALMENIA.Core.Quest;

namespace JALMENIA.Services.Quest {
    /// <summary>
    /// The carried tea: StartCarry picks it up; a spill or a delivery ends the carry and is
    /// announced only while carrying.
    /// </summary>
    public sealed class CarryService : ICarryService {
        public bool IsCarrying { get; private set; }

        public event Action OnTeaSpilled;
        public event Action OnTeaDelivered;

        public void StartCarry() {
            IsCarrying = true;
        }

        public void SpillTea() {
            if (!IsCarrying) return;
            IsCarrying = false;
            OnTeaSpilled?.Invoke();
        }

        public void DeliverTea() {
            if (!IsCarrying) return;
            IsCarrying = false;
            OnTeaDelivered?.Invoke();
        }
    }
}
