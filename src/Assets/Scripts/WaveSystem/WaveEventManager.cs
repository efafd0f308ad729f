using System;

namespace WaveSystem
{
    public static class WaveEventManager
    {
        public static event Action<WaveData> OnWaveStarted;
        public static event Action<WaveData> OnWaveCompleted;
        public static event Action<int, int> OnWaveProgress; // currentKills, totalEnemies
        public static event Action OnAllWavesCompleted;

        public static void InvokeWaveStarted(WaveData waveData)
        {
            OnWaveStarted?.Invoke(waveData);
        }

        public static void InvokeWaveCompleted(WaveData waveData)
        {
            OnWaveCompleted?.Invoke(waveData);
            waveData.OnWaveComplete?.Invoke();
        }

        public static void InvokeWaveProgress(int currentKills, int totalEnemies)
        {
            OnWaveProgress?.Invoke(currentKills, totalEnemies);
        }

        public static void InvokeAllWavesCompleted()
        {
            OnAllWavesCompleted?.Invoke();
        }
    }
}
