using System.Collections.Generic;

namespace Modifiers
{
    /// <summary>
    /// ModierCondition Data Class
    ///
    /// Class defining the conditions or restrictions of the modifier
    /// May include conditions like, if built, if defending,
    /// if attaher in within range, if x resource in player's treasury etc.
    /// </summary>
    public class ModifierCondition
    {
        public ModifierCondition() { }

        /// <summary>
        /// Sorts the caller's tags list in place so that element-wise equality works no matter what
        /// order the tags were given in. Every condition built here is appended to
        /// uniqueConditions; no duplicate check is made.
        /// </summary>
        public static ModifierCondition Factory(    List<ModifierCondition> uniqueConditions,
                                                    EModConditionalType type,
                                                    EConditionalLogicType logic,
                                                    List<TagEnum> tags, bool passCondition)
        {
            ModifierCondition condition = new ModifierCondition();

            // Dont store a full copy of the tags array, just be sure it's sorted
            condition.LiveRange = 0;
            condition.ConditionalType = type;
            condition.Logic = logic;
            condition.Goal = passCondition;
            if (tags == null)
                condition.Tags = new TagEnum[0];
            else
            {
                condition.Tags = new TagEnum[tags.Count];
                tags.Sort();
                tags.CopyTo(condition.Tags);
            }
            uniqueConditions.Add(condition);
            return condition;
        }

        public EModConditionalType ConditionalType
        {
            get;
            protected set;
        }
        public TagEnum[] Tags
        {
            get;
            protected set;
        }
        public bool Goal
        {
            get;
            protected set;
        }
        public EConditionalLogicType Logic
        {
            get;
            protected set;
        }
        public int LiveRange
        {
            get;
            set;
        }

        /// <summary>
        /// Determins if two arrays of the same length have equal items acording to the EqualityOperator
        /// </summary>
        private static bool AreArraysEqual(TagEnum[] arrayA, TagEnum[] arrayB)
        {
            if (arrayA.Length != arrayB.Length)
                return false;
            for (int i = 0; i < arrayA.Length; i++)
            {
                if (arrayA[i] != arrayB[i])
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Tags are compared by position, which relies on both arrays having been sorted by
        /// Factory.
        /// </summary>
        public bool Equals(EModConditionalType type, bool passCondition, TagEnum[] tags)
        {
            if (this.ConditionalType == type && this.Goal == passCondition)
            {
                if (this.Tags.Length == 0 && tags.Length == 0)
                    return true;
                else
                    return AreArraysEqual(Tags, tags);
            }
            return false;
        }

        /// <summary>
        /// Compares a given token to this token
        /// </summary>
        /// <param name="other">The token that is being compaired to this token: Both must be valid tokens</param>
        /// <returns>Returns true if this token is equivalent to the given token, returns false otherwise</returns>
        public bool Equals(ModifierCondition other)
        {
            return Equals(other.ConditionalType, other.Goal, other.Tags);
        }

        /// <summary>
        /// Passing null throws instead of returning false. A non-condition object becomes null
        /// through the cast and fails inside Equals(ModifierCondition).
        /// </summary>
        public override bool Equals(object obj) {
            if (obj == null) {
                throw new System.Exception("Tried to compare a null MidifierCondition");
            }
            return this.Equals(obj as ModifierCondition);
        }

        /// <summary>
        /// Uses the reference hash, so conditions that are equal can still hash differently in a
        /// hashed collection.
        /// </summary>
        public override int GetHashCode(){
            return base.GetHashCode();
        }

    }
}
