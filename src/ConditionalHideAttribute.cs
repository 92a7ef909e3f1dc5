/*
 * Stores the name of a controlling bool or enum field plus either a show-if flag or an enum index;
 * the chosen constructor sets one and leaves the other at its default.
 */
using UnityEngine;

namespace UltimateProceduralUnderwaterAndIslands
{
    /// <summary>
    /// Hides the annotated field unless <see cref="ConditionalSourceField"/> evaluates to true.
    /// </summary>
    [System.AttributeUsage(System.AttributeTargets.Field | System.AttributeTargets.Property, Inherited = true)]
    public sealed class ConditionalHideAttribute : PropertyAttribute
    {
        public readonly string ConditionalSourceField;
        public readonly bool ShowIfTrue;
        public readonly int EnumIndex;

        public ConditionalHideAttribute(string boolFieldName, bool showIfTrue)
        {
            ConditionalSourceField = boolFieldName;
            ShowIfTrue = showIfTrue;
        }

        /// <summary>
        /// Chosen by an int second argument; ShowIfTrue stays false here.
        /// </summary>
        public ConditionalHideAttribute(string enumFieldName, int enumIndex)
        {
            ConditionalSourceField = enumFieldName;
            EnumIndex = enumIndex;
        }
    }
}
