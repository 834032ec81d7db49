// Stand-in for UnityEngine (Unity engine maths): Color, Color32, Gradient and its keys.
using System;
using System.Globalization;

namespace UnityEngine
{
    public struct Color : IEquatable<Color>
    {
        public float r;
        public float g;
        public float b;
        public float a;

        public Color(float r, float g, float b, float a) { this.r = r; this.g = g; this.b = b; this.a = a; }
        public Color(float r, float g, float b) : this(r, g, b, 1f) { }

        public static Color red => new Color(1f, 0f, 0f, 1f);
        public static Color green => new Color(0f, 1f, 0f, 1f);
        public static Color blue => new Color(0f, 0f, 1f, 1f);
        public static Color white => new Color(1f, 1f, 1f, 1f);
        public static Color black => new Color(0f, 0f, 0f, 1f);
        public static Color yellow => new Color(1f, 0.92156863f, 0.015686275f, 1f);
        public static Color cyan => new Color(0f, 1f, 1f, 1f);
        public static Color magenta => new Color(1f, 0f, 1f, 1f);
        public static Color gray => new Color(0.5f, 0.5f, 0.5f, 1f);

        public static Color Lerp(Color a, Color b, float t) => LerpUnclamped(a, b, Mathf.Clamp01(t));
        public static Color LerpUnclamped(Color a, Color b, float t)
            => new Color(a.r + (b.r - a.r) * t, a.g + (b.g - a.g) * t, a.b + (b.b - a.b) * t, a.a + (b.a - a.a) * t);

        public static void RGBToHSV(Color rgbColor, out float H, out float S, out float V)
        {
            if (rgbColor.b > rgbColor.g && rgbColor.b > rgbColor.r) RGBToHSVHelper(4f, rgbColor.b, rgbColor.r, rgbColor.g, out H, out S, out V);
            else if (rgbColor.g > rgbColor.r) RGBToHSVHelper(2f, rgbColor.g, rgbColor.b, rgbColor.r, out H, out S, out V);
            else RGBToHSVHelper(0f, rgbColor.r, rgbColor.g, rgbColor.b, out H, out S, out V);
        }

        static void RGBToHSVHelper(float offset, float dominant, float one, float two, out float H, out float S, out float V)
        {
            V = dominant;
            if (V != 0f)
            {
                float small = one > two ? two : one;
                float diff = V - small;
                if (diff != 0f)
                {
                    S = diff / V;
                    H = offset + (one - two) / diff;
                }
                else
                {
                    S = 0f;
                    H = offset + (one - two);
                }
                H /= 6f;
                if (H < 0f) H += 1f;
            }
            else
            {
                S = 0f;
                H = 0f;
            }
        }

        public static Color HSVToRGB(float H, float S, float V) => HSVToRGB(H, S, V, true);

        public static Color HSVToRGB(float H, float S, float V, bool hdr)
        {
            Color c = white;
            if (S == 0f)
            {
                c.r = c.g = c.b = V;
                return c;
            }
            if (V == 0f)
            {
                c.r = c.g = c.b = 0f;
                return c;
            }
            float h = H * 6f;
            int sector = (int)Math.Floor(h);
            float t = h - sector;
            float v1 = V * (1f - S), v2 = V * (1f - S * t), v3 = V * (1f - S * (1f - t));
            switch (sector)
            {
                case 0: c.r = V; c.g = v3; c.b = v1; break;
                case 1: c.r = v2; c.g = V; c.b = v1; break;
                case 2: c.r = v1; c.g = V; c.b = v3; break;
                case 3: c.r = v1; c.g = v2; c.b = V; break;
                case 4: c.r = v3; c.g = v1; c.b = V; break;
                case 5: c.r = V; c.g = v1; c.b = v2; break;
                case 6: c.r = V; c.g = v3; c.b = v1; break;
                case -1: c.r = V; c.g = v1; c.b = v2; break;
                default: c.r = c.g = c.b = 0f; break;
            }
            if (!hdr)
            {
                c.r = Mathf.Clamp01(c.r);
                c.g = Mathf.Clamp01(c.g);
                c.b = Mathf.Clamp01(c.b);
            }
            return c;
        }

        public static Color operator -(Color a, Color b) => new Color(a.r - b.r, a.g - b.g, a.b - b.b, a.a - b.a);
        public static bool operator ==(Color lhs, Color rhs) => (Vector4)lhs == (Vector4)rhs;
        public static bool operator !=(Color lhs, Color rhs) => !(lhs == rhs);
        public static implicit operator Vector4(Color c) => new Vector4(c.r, c.g, c.b, c.a);

        public bool Equals(Color other) => r == other.r && g == other.g && b == other.b && a == other.a;
        public override bool Equals(object other) => other is Color c && Equals(c);
        public override int GetHashCode() => ((Vector4)this).GetHashCode();
        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "RGBA({0:F3}, {1:F3}, {2:F3}, {3:F3})", r, g, b, a);
    }

    public struct Color32 : IEquatable<Color32>
    {
        public byte r;
        public byte g;
        public byte b;
        public byte a;

        public Color32(byte r, byte g, byte b, byte a) { this.r = r; this.g = g; this.b = b; this.a = a; }

        static byte ToByte(float f) => (byte)Math.Round(Mathf.Clamp01(f) * 255f);

        public static implicit operator Color32(Color c) => new Color32(ToByte(c.r), ToByte(c.g), ToByte(c.b), ToByte(c.a));

        public bool Equals(Color32 o) => r == o.r && g == o.g && b == o.b && a == o.a;
        public override bool Equals(object other) => other is Color32 c && Equals(c);
        public override int GetHashCode() => r | (g << 8) | (b << 16) | (a << 24);
        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "RGBA({0}, {1}, {2}, {3})", r, g, b, a);
    }

    public enum GradientMode
    {
        Blend = 0,
        Fixed = 1
    }

    public struct GradientColorKey
    {
        public Color color;
        public float time;

        public GradientColorKey(Color col, float time) { color = col; this.time = time; }
    }

    public struct GradientAlphaKey
    {
        public float alpha;
        public float time;

        public GradientAlphaKey(float alpha, float time) { this.alpha = alpha; this.time = time; }
    }

    [Serializable]
    public class Gradient
    {
        GradientColorKey[] m_ColorKeys = { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) };
        GradientAlphaKey[] m_AlphaKeys = { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(1f, 1f) };

        public GradientMode mode { get; set; }

        /// <summary>
        /// Unity allows at most eight color keys and eight alpha keys in a gradient; these setters
        /// take any count.
        /// </summary>
        public GradientColorKey[] colorKeys
        {
            get => (GradientColorKey[])m_ColorKeys.Clone();
            set
            {
                m_ColorKeys = (GradientColorKey[])value.Clone();
                Array.Sort(m_ColorKeys, (p, q) => p.time.CompareTo(q.time));
            }
        }

        public GradientAlphaKey[] alphaKeys
        {
            get => (GradientAlphaKey[])m_AlphaKeys.Clone();
            set
            {
                m_AlphaKeys = (GradientAlphaKey[])value.Clone();
                Array.Sort(m_AlphaKeys, (p, q) => p.time.CompareTo(q.time));
            }
        }

        public Color Evaluate(float time)
        {
            Segment(Array.ConvertAll(m_ColorKeys, k => k.time), time, out int c0, out int c1, out float fc);
            Segment(Array.ConvertAll(m_AlphaKeys, k => k.time), time, out int a0, out int a1, out float fa);
            Color c = m_ColorKeys.Length == 0 ? Color.white : Color.LerpUnclamped(m_ColorKeys[c0].color, m_ColorKeys[c1].color, fc);
            c.a = m_AlphaKeys.Length == 0 ? 1f : Mathf.LerpUnclamped(m_AlphaKeys[a0].alpha, m_AlphaKeys[a1].alpha, fa);
            return c;
        }

        void Segment(float[] times, float t, out int i0, out int i1, out float f)
        {
            i0 = i1 = 0;
            f = 0f;
            int n = times.Length;
            if (n == 0 || t <= times[0]) return;
            i0 = i1 = n - 1;
            for (int i = 1; i < n; i++)
            {
                if (t > times[i]) continue;
                i0 = i - 1;
                i1 = i;
                f = mode == GradientMode.Fixed ? 1f : times[i] > times[i - 1] ? (t - times[i - 1]) / (times[i] - times[i - 1]) : 1f;
                return;
            }
        }
    }
}
