using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Records this transform on every physics tick while RecordingEnabled, 40 bytes a frame:
/// position (3 floats), rotation (x, y, z, w), scale (3 floats), little-endian. Read back by TimeAttackGhost.
/// </summary>
public class TransformRecorder : MonoBehaviour
{
	public const int BytesPerFrame = 40;

	public bool RecordingEnabled;

	private readonly List<byte> recordData = new List<byte>();
	private readonly byte[] frameBytes = new byte[BytesPerFrame];

	public int framesRecorded { get { return recordData.Count / BytesPerFrame; } }

	private void FixedUpdate()
	{
		if (!RecordingEnabled)
			return;

		Vector3 p = transform.position;
		Quaternion r = transform.rotation;
		Vector3 s = transform.localScale;
		float[] values = { p.x, p.y, p.z, r.x, r.y, r.z, r.w, s.x, s.y, s.z };
		for (int i = 0; i < values.Length; i++)
			BinaryPrimitives.WriteSingleLittleEndian(frameBytes.AsSpan(i * 4), values[i]);
		recordData.AddRange(frameBytes);
	}

	public void DeleteRecording()
	{
		recordData.Clear();
	}

	public byte[] GetRecordData()
	{
		return recordData.ToArray();
	}
}
