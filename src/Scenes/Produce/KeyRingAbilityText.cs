/*
 * Holds one ability text's unit string, value and special-ability flag.
 */
namespace Scenes.Produce {
    public class KeyRingAbilityText {
        public string unit = string.Empty;
        public float value;
        public bool isSpecialAbility = false;
    }
}
