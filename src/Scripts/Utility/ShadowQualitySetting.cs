// Contiguous from 0: UIScreenSettings steps through it as an int.
public enum ShadowQualitySetting { Off, Low, Medium, High, VeryHigh }
