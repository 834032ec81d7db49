// Stored and parsed by name (SaveLoad).
public enum DeathmatchItemSpawnRate { Off, Slow, Normal, Fast }
