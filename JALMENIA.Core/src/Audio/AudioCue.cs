namespace JALMENIA.Core.Audio {
    /// <summary>
    /// Tüm oyun seslerinin enum ID'leri (oyun-tasarim.md §12.3). Bütün zıplama/KO/collectible/dash/wall-jump sesleri buradan
    /// geçer — sistemler bir AudioClip veya AudioSource referansı tutmaz, yalnız
    /// <c>Play(AudioCue)</c> çağırır.
    /// </summary>
    public enum AudioCue {
        /// <summary>
        /// Values are explicit so reordering entries never remaps an existing cue; new cues should
        /// take the next unused number.
        /// </summary>
        None = 0,

        // Zıplama / zemin
        Jump = 1,
        DoubleJump = 2,
        Land = 3,

        // Collectible
        Collect = 4,
        BossHit = 5,
        BossDefeated = 6,
        PlayerPunch = 7,
        EnemyHit = 8,
        EnemyDeath = 9,

        // Combat / weapons
        Dash = 10,
        WaterFire = 11,
        /// <summary>
        /// Played instead of WaterFire when the tank is empty, so a fire attempt always gives some
        /// feedback.
        /// </summary>
        WaterDryFire = 12,     // empty-tank cue
        ThrowLob = 13,         // snowball / water balloon
        Soak = 14,             // hit on player/target
        SoakOut = 15,          // player KO
        SplatImpact = 16,      // big splash impact on an opponent
        WaterRefill = 17,      // pick up tank / refill
        GunPickup = 18,
        WeaponSwitch = 19,     // swap active throwable
        ScopeIn = 20,
        ScopeOut = 21,
        PoolSplash = 22,
        CountdownTick = 23,
        CountdownGo = 24,      // countdown finished, play
        RoundWin = 25,
        RoundLose = 26,
        HitConfirm = 27,       // boxing/melee hit registered
        UiNavigate = 28,
        UiClick = 29,
        UiBack = 30,
        UiConfirm = 31,
        UiError = 32,
        CosmeticEquip = 33,
        BossPhase = 34,        // boss enters its next phase
        CatCheer = 35,         // round ended in a draw
        SabriIdle = 36,
    }
}
