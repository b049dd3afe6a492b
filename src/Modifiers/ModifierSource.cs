/*
 * Identifies where a modifier comes from by system, name, buff tag, age level and skill ID, and
 * compares two sources. Compare adds an age level check on top of CompareIgnoreAgeLevel. MiscTag,
 * filled for wonders from the wonder's active stat, plays no part in either comparison.
 */
namespace Modifiers
{
    public class ModifierSource
    {
        public ModifierSource(EModifierSystem system, string name, TagEnum buffTag, int ageLevel, int skillID)
        {
            this.System = system;
            this.Name = name;
            this.BuffTag = buffTag;
            this.AgeLevel = ageLevel;
            this.SkillID = skillID;

            this.MiscTag = TagEnum.none;
            if (this.System == EModifierSystem.wonder)
            {
                this.MiscTag = WonderHelper.GetActiveStat(Name);
            }
        }

        public EModifierSystem System {
            get;
            protected set;
        }

        public string Name {
            get;
            protected set;
        }

        public TagEnum BuffTag {
            get;
            protected set;
        }

        public TagEnum MiscTag {
            get;
            protected set;
        }

        public int AgeLevel {
            get;
            protected set;
        }

        public int SkillID {
            get;
            protected set;
        }

        public  bool Compare(ModifierSource other)
        {
            // Ignore MiscTag because it isn't required to uniquly identify
            if (!CompareIgnoreAgeLevel(other) || AgeLevel != other.AgeLevel) {
                return false;
            }
            return true;
        }

        public bool CompareIgnoreAgeLevel(ModifierSource other)
        {
            // Skill IDs matter only when both sides set one: if either is the default -1, any
            // skill ID matches. So a source with SkillID 4 matches one with -1, but not one with
            // 5.
            if (SkillID != ModifierDefaults.DEFAULT_SKILLID && other.SkillID != ModifierDefaults.DEFAULT_SKILLID && SkillID != other.SkillID) {
                return false;
            }
            // Names compare with ordinal string equality, so case differences count.
            if (System != other.System || Name != other.Name || BuffTag != other.BuffTag) {
                return false;
            }
            return true;
        }

        public override string ToString()
        {
            string toString = string.Format("[Modifier Source: System={0}, Name={1}, BuffTag={2}, MiscTag={3}, AgeLevel={4}, SkillID={5}]",
                                            System.ToString(), Name, Tag.GetStringFromTag(BuffTag), Tag.GetStringFromTag(MiscTag), AgeLevel, SkillID);
            return toString;
        }
    }
}
