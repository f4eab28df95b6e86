namespace JALMENIA.Core.Combat {
    /// <summary>
    /// Uniform "can be hurt" contract.
    /// </summary>
    public interface IDamageable {
        void TakeDamage(int amount);
    }
}
