/*
 * A value type with one boolean per input action: movement, jump, attack, grenade, slow motion,
 * weapon choice, menu keys, function keys and debug keys. Because it is a struct, a whole input
 * state is copied when assigned or passed.
 */
namespace DorneMex.FControls
{
    public struct ControlsList
    {
        public bool KeyUp;
        public bool KeyDown;
        public bool KeyLeft;
        public bool KeyRight;
        public bool KeyJump;
        public bool KeyAttack;
        public bool KeyGrenade;
        public bool KeySlomo;
        /// <summary>
        /// The five weapon slots are separate flags rather than one index, so more than one can be
        /// true at once.
        /// </summary>
        public bool WeaponSelect1;
        public bool WeaponSelect2;
        public bool WeaponSelect3;
        public bool WeaponSelect4;
        public bool WeaponSelect5;
        public bool NextWeapon;
        public bool PrevWeapon;
        public bool CycleWeapons;
        public bool KeyStart;
        public bool KeyBack;
        public bool KeyEnter;
        public bool KeyEscape;
        public bool KeyF1;
        public bool KeyF2;
        public bool KeyF3;
        public bool KeyF4;
        public bool KeyF12;
        public bool XboxB;
        public bool Debug1;
        public bool Debug2;
        public bool Debug3;
        public bool Debug4;
    }
}
