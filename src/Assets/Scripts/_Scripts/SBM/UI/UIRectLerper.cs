using System.Collections.Generic;
using UnityEngine;
using MEC;

/// <summary>
/// Slides (and optionally scales) a UI element between its shown pose, the one it has in the scene,
/// and a hidden pose, over unscaled time so it also works while the game is paused.
/// A hidden element is deactivated; lerping in activates it again.
/// </summary>
public class UIRectLerper : MonoBehaviour
{
	[Header("Hidden pose, relative to the shown pose")]
	public Vector2 HiddenOffset = new Vector2(0f, -1080f);
	public float HiddenScale = 1f; // 1 = no scaling
	public float LerpDuration = SBMConstants.UIPanelTransitionsDuration;

	private RectTransform m_rt;
	private Vector2 m_shownPos;
	private Vector3 m_shownScale;
	private float m_t; // 0 = hidden, 1 = shown
	private bool m_initialized;
	private CoroutineHandle m_handle;

	public RectTransform RT { get { Init(); return m_rt; } }

	private void Awake()
	{
		Init();
	}

	private void Init()
	{
		if (m_initialized)
			return;
		m_initialized = true;
		m_rt = GetComponent<RectTransform>();
		m_shownPos = m_rt.anchoredPosition;
		m_shownScale = m_rt.localScale;
		m_t = gameObject.activeSelf ? 1f : 0f;
	}

	public bool IsLerping()
	{
		return m_handle.IsRunning;
	}

	// Shown only once an In lerp has finished.
	public bool IsShown()
	{
		Init();
		return !IsLerping() && m_t >= 1f && gameObject.activeSelf;
	}

	public bool IsHidden()
	{
		Init();
		return !IsLerping() && (m_t <= 0f || !gameObject.activeSelf);
	}

	public void SetHidden(bool hidden)
	{
		Init();
		Timing.KillCoroutines(m_handle);
		m_t = hidden ? 0f : 1f;
		ApplyPose();
		gameObject.SetActive(!hidden);
	}

	public void KillLerpCoroutine()
	{
		Timing.KillCoroutines(m_handle);
	}

	public CoroutineHandle DoLerp(LerpType lerpType)
	{
		return DoLerpAfterTime(lerpType, 0f);
	}

	public CoroutineHandle DoLerpAfterTime(LerpType lerpType, float delay)
	{
		Init();
		Timing.KillCoroutines(m_handle);
		if (delay <= 0f)
			PrepareLerp(lerpType);
		m_handle = Timing.RunCoroutine(_Lerp(lerpType, delay));
		return m_handle;
	}

	// An inactive element counts as hidden: an In lerp starts from the hidden pose.
	private void PrepareLerp(LerpType lerpType)
	{
		if (gameObject.activeSelf)
			return;
		m_t = 0f;
		ApplyPose();
		if (lerpType == LerpType.In)
			gameObject.SetActive(true);
	}

	private IEnumerator<float> _Lerp(LerpType lerpType, float delay)
	{
		if (delay > 0f)
		{
			for (float waited = 0f; waited < delay; waited += Time.unscaledDeltaTime)
				yield return Timing.WaitForOneFrame;
			if (this == null)
				yield break;
			PrepareLerp(lerpType);
		}

		float target = lerpType == LerpType.In ? 1f : 0f;
		while (m_t != target)
		{
			yield return Timing.WaitForOneFrame;
			if (this == null)
				yield break;
			m_t = Mathf.MoveTowards(m_t, target, LerpDuration > 0f ? Time.unscaledDeltaTime / LerpDuration : 1f);
			ApplyPose();
		}

		if (lerpType == LerpType.Out)
			gameObject.SetActive(false);
	}

	private void ApplyPose()
	{
		float h = Mathfx.Hermite(0f, 1f, m_t);
		m_rt.anchoredPosition = m_shownPos + HiddenOffset * (1f - h);
		if (HiddenScale != 1f)
			m_rt.localScale = m_shownScale * Mathf.Lerp(HiddenScale, 1f, h);
	}
}
