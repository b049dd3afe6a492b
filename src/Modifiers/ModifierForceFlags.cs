/*
 * Holds two public flags; Clear resets only enabled and leaves shouldApplyCoalitions as it was.
 */
namespace Modifiers
{
    public class ModifierForceFlags
    {
        public bool enabled;
        public bool shouldApplyCoalitions;

        public ModifierForceFlags() { }

        public void Clear()
        {
            enabled = false;
        }
    }
}
