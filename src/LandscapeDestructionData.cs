/*
 * Serializable record pairing a landscape identifier and format version with an ordered list of
 * deform operations.
 */
using System;
using System.Collections.Generic;

namespace UltimateProceduralUnderwaterAndIslands
{
    [Serializable]
    public sealed class LandscapeDestructionData
    {
        public string landscapeId;
        public int version = 1;

        public List<LandscapeDeformOperation> operations = new List<LandscapeDeformOperation>();
    }
}
