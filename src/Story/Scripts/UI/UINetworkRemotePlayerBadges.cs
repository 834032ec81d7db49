using System.Collections.Generic;
using UnityEngine;
using MEC;

/// <summary>
/// The remote player's badges on the level complete screen in online co-op: AwardBadge lerps in
/// the badge of that type after a delay, as the local badges do.
/// </summary>
public class UINetworkRemotePlayerBadges : MonoBehaviour
{
	[SerializeField] private UIRectLerper Badge_Completion;
	[SerializeField] private UIRectLerper Badge_Carrot;
	[SerializeField] private UIRectLerper Badge_TimeAttack;
	[SerializeField] private AudioClip SE_BadgeAward;

	private static UINetworkRemotePlayerBadges _instance;

	public static UINetworkRemotePlayerBadges instance
	{
		get
		{
			if (_instance == null)
				_instance = UIManager.Instance.GetComponentInChildren<UINetworkRemotePlayerBadges>(true);
			return _instance;
		}
	}

	private void Awake()
	{
		_instance = this;
	}

	public void AwardBadge(BadgeType type, float delay)
	{
		UIRectLerper badge = null;
		switch (type)
		{
			case BadgeType.Completion: badge = Badge_Completion; break;
			case BadgeType.Carrot: badge = Badge_Carrot; break;
			case BadgeType.TimeAttack: badge = Badge_TimeAttack; break;
		}
		if (badge != null)
			Timing.RunCoroutine(_AwardBadge(badge, delay));
	}

	private IEnumerator<float> _AwardBadge(UIRectLerper badge, float delay)
	{
		for (float waited = 0f; waited < delay; waited += Time.unscaledDeltaTime)
			yield return Timing.WaitForOneFrame;
		if (badge == null)
			yield break;

		badge.SetHidden(true);
		yield return Timing.WaitUntilDone(badge.DoLerp(LerpType.In));
		UIManager.Instance.PlayOneShotSoundEffect(SE_BadgeAward);
	}
}
