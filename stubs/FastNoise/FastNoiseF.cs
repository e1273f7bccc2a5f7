// Stand-in for the FastNoiseF noise library (global namespace), written from its callers: seeded
// 2D Perlin gradient noise in about [-1, 1], and its fractal sum of octaves (each at twice the
// frequency and half the weight of the one before). The default frequency is 1, since the callers
// scale their coordinates themselves. Reentrant: the settings are only read while sampling.
using System;

public class FastNoiseF
{
    public enum Interp { Linear, Hermite, Quintic }

    readonly int seed;
    float frequency = 1f;
    int octaves = 3;
    Interp interp = Interp.Quintic;

    public FastNoiseF(int seed = 1337) { this.seed = seed; }

    public void SetFrequency(float value) => frequency = value;
    public void SetFractalOctaves(int value) => octaves = Math.Max(1, value);
    public void SetInterp(Interp value) => interp = value;

    public float GetPerlin(float x, float y) => Perlin(seed, x * frequency, y * frequency);

    public float GetPerlinFractal(float x, float y)
    {
        x *= frequency; y *= frequency;
        float sum = 0f, weight = 1f, total = 0f;
        for (int o = 0; o < octaves; o++)
        {
            sum += Perlin(seed + o, x, y) * weight;
            total += weight;
            weight *= 0.5f; x *= 2f; y *= 2f;
        }
        return sum / total;
    }

    float Fade(float t)
    {
        switch (interp)
        {
            case Interp.Linear: return t;
            case Interp.Hermite: return t * t * (3 - 2 * t);
            default: return t * t * t * (t * (t * 6 - 15) + 10);
        }
    }

    static float Gradient(int seed, int ix, int iy, float dx, float dy)
    {
        unchecked
        {
            uint h = (uint)(seed * 0x27d4eb2d) ^ (uint)(ix * 0x165667b1) ^ (uint)(iy * 0x1b873593);
            h ^= h >> 15; h *= 0x85ebca6b; h ^= h >> 13;
            double angle = (h & 0xFFFF) / 65536.0 * 2 * Math.PI;
            return (float)(Math.Cos(angle) * dx + Math.Sin(angle) * dy);
        }
    }

    float Perlin(int s, float x, float y)
    {
        int x0 = (int)Math.Floor(x), y0 = (int)Math.Floor(y);
        float dx = x - x0, dy = y - y0, u = Fade(dx), v = Fade(dy);
        float a = Gradient(s, x0, y0, dx, dy), b = Gradient(s, x0 + 1, y0, dx - 1, dy);
        float c = Gradient(s, x0, y0 + 1, dx, dy - 1), d = Gradient(s, x0 + 1, y0 + 1, dx - 1, dy - 1);
        float top = a + (b - a) * u, bottom = c + (d - c) * u;
        return (top + (bottom - top) * v) * 1.4142135f;
    }
}
