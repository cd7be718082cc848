/*
 * Produces a repeatable number sequence from a seed using a linear congruential step, where each
 * result becomes the next seed, and scales results into int or double ranges.
 */
using UnityEngine;

public class PredictableRandomNumberGenerator
{
    private long _seed;
    private readonly long _modulus;
    private readonly long _multiplier;
    private readonly long _increment;
    private const long DEFAULT_MOD1 = 2;
    private const long DEFAULT_MOD2 = 32;
    private const long DEFAULT_MULT = 1103515245;
    private const long DEFAULT_INC = 12345;
    private const long DIVISOR = 4294967295;
    public PredictableRandomNumberGenerator(long seed) : this((long)Mathf.Pow(DEFAULT_MOD1, DEFAULT_MOD2), DEFAULT_MULT, DEFAULT_INC, seed) { }
    public PredictableRandomNumberGenerator(long modulus, long multiplier, long increment, long seed)
    {
        _modulus = modulus;
        _multiplier = multiplier;
        _increment = increment;
        _seed = seed;
    }
    /// <summary>
    /// With the default modulus the seed stays below 2^32, so its product with the default
    /// multiplier stays under about 4.8e18 and fits in a long.
    /// </summary>
    public long Next() => _seed = ((_multiplier * _seed + _increment) % _modulus);
    public double Next(double min, double max) => ((max - min) * (Next() / (double)DIVISOR) + min);
    public int Next(int min, int max) => (int)((max - min) * (Next() / (double)DIVISOR) + min);
    public void NextRef(int min, int max, ref int result) => result = (int)((max - min) * (Next() / (double)DIVISOR) + min);
}
