namespace Modifiers
{
    public class ModifierDefaults {
        public ModifierDefaults() { }
        public static TagEnum          DEFAULT_ENTITYID        = TagEnum.none;
        public static string           DEFAULT_NAME            = "none";
        public static int              DEFAULT_MASTERY_SKILLID = -1;
        public static int              DEFAULT_AGELEVEL        = -1;

        // Relies on the integer types having the same value but can't be referenced due to minimum age being 2
        public static int              DEFAULT_SKILLID         = -1;

        public static int              DEFAULT_CONTAINER_SIZE  = 100;
    }
}
