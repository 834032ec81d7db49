using System;
using System.Runtime.InteropServices;

/// <summary>
/// A snapshot of the story badges of a save file, sent whole to the remote player in online co-op
/// (an unmanaged struct of fixed size). Bit i of a mask is set when story level i has that badge.
/// </summary>
[Serializable]
[StructLayout(LayoutKind.Sequential)]
public struct BadgeData
{
	public const int MaxLevels = 64;

	public uint TickNumber;
	public int BadgeCount;
	public ulong Mask_Completion;
	public ulong Mask_Carrot;
	public ulong Mask_TimeAttack;
	public ulong Mask_CoopCompletion;

	public static BadgeData LoadFromSaveFile()
	{
		BadgeData data = new BadgeData();
		data.BadgeCount = SaveLoad.GetStoryBadgeCount();
		int levelCount = Math.Min(LevelManager.StoryLevels.Length, MaxLevels);
		foreach (BadgeType type in Enum.GetValues(typeof(BadgeType)))
		{
			ulong mask = 0;
			for (int level = 0; level < levelCount; level++)
			{
				if (SaveLoad.BadgeIsUnlocked(level, type))
					mask |= 1UL << level;
			}
			data.SetMask(type, mask);
		}
		return data;
	}

	public bool HasBadge(BadgeType type, int level)
	{
		return level >= 0 && level < MaxLevels && (GetMask(type) & (1UL << level)) != 0;
	}

	// A level is locked while the badge count is below its unlock requirement; a level that doesn't exist is locked.
	public bool LevelIsLocked(int level)
	{
		if (level < 0 || level >= LevelManager.StoryLevels.Length)
			return true;
		return BadgeCount < LevelManager.StoryLevels[level].BadgeUnlockRequirement;
	}

	private ulong GetMask(BadgeType type)
	{
		switch (type)
		{
			case BadgeType.Completion: return Mask_Completion;
			case BadgeType.Carrot: return Mask_Carrot;
			case BadgeType.TimeAttack: return Mask_TimeAttack;
			case BadgeType.CoopCompletion: return Mask_CoopCompletion;
			default: return 0;
		}
	}

	private void SetMask(BadgeType type, ulong mask)
	{
		switch (type)
		{
			case BadgeType.Completion: Mask_Completion = mask; break;
			case BadgeType.Carrot: Mask_Carrot = mask; break;
			case BadgeType.TimeAttack: Mask_TimeAttack = mask; break;
			case BadgeType.CoopCompletion: Mask_CoopCompletion = mask; break;
		}
	}
}
