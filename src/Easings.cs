/*
 * Maps a linear progress value to an eased one, falling back to the unchanged progress for any
 * function without its own case.
 */
using System;

namespace Sledgemapper
{
    public static class Easings
    {
        public enum Functions
        {
            CircularIn
        }

        /// <summary>
        /// Eases a progress from 0 to 1.
        /// </summary>
        public static float Interpolate(float progress, Functions function)
        {
            // For CircularIn with progress 0.6, the result is 1 - sqrt(1 - 0.36) = 1 - 0.8 = 0.2,
            // so the value starts slowly and speeds up toward 1. Progress is expected to lie
            // between 0 and 1.
            return function switch
            {
                Functions.CircularIn => 1f - MathF.Sqrt(1f - progress * progress),
                _ => progress
            };
        }
    }
}
