/*
 * Polls keyboard and gamepad once per frame and keeps the previous and current snapshots, so
 * queries can tell held input from a fresh press. Gamepad polling and rumble only start once
 * CheckWhichPlayerPressedStart has bound the first pad seen pressing Start. Rumble requests fill a
 * fixed pool of slots, and each Update mixes the live slots into one vibration setting for the
 * bound pad. Update must run before the frame's queries for the edge checks to compare consecutive
 * frames.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using System;
using System.Collections.Generic;
using System.Linq;

namespace DorneMex.FControls
{
    public class XNAControls
    {
        private static XNAControls inst;
        /// <summary>
        /// The instance is created lazily on first access. The constructor is public, so other
        /// instances can still exist alongside this one.
        /// </summary>
        public static XNAControls Instance
        {
            get
            {
                if (inst == null)
                    inst = new XNAControls();

                return inst;
            }
        }

        /// <summary>
        /// The empty initial handler lets the event be invoked without a null check.
        /// </summary>
        public event Action PlayerPressedStart = () => { };

        public GamePadState PrevPadState { get; private set; }
        public GamePadState CurPadState { get; private set; }
        public KeyboardState PrevKeyState { get; private set; }
        public KeyboardState CurKeyState { get; private set; }
        public PlayerIndex? PlayerWhoPressedStart { get; private set; }
        /// <summary>
        /// This is true while no pad is bound, so callers only see false after a bound pad
        /// disconnects.
        /// </summary>
        public bool ActiveControllerConnected
        {
            get
            {
                if (PlayerWhoPressedStart == null)
                    return true;
                else
                    return GamePad.GetState(PlayerWhoPressedStart.Value).IsConnected;
            }
        }

        /// <summary>
        /// The pool is fixed at ten slots, created once and reused, so playing a rumble never
        /// allocates.
        /// </summary>
        private const int MaxEffectCount = 10;
        private List<RumbleEffect> rumbleEffects;
        public XNAControls()
        {
            rumbleEffects = new List<RumbleEffect>(MaxEffectCount);
            for (int i = 0; i < MaxEffectCount; i++)
            {
                rumbleEffects.Add(new RumbleEffect());
            }
        }

        public void Update(float timeFactor)
        {
            PrevKeyState = CurKeyState;
            CurKeyState = Keyboard.GetState();
            // Until a player is bound, the pad snapshots keep their last values and rumble slots
            // do not count down.
            if (PlayerWhoPressedStart != null)
            {
                PlayerIndex player = PlayerWhoPressedStart.Value;
                PrevPadState = CurPadState;
                CurPadState = GamePad.GetState(player);
                updateRumble(timeFactor);
            }
        }

        public bool HasKeyBeenPressed(Keys key)
        {
            // Edge detection: this is true only on the frame the key goes from up to down. A held
            // key returns false from the second frame on.
            return (PrevKeyState.IsKeyUp(key) && CurKeyState.IsKeyDown(key));
        }

        public bool HasButtonBeenPressed(Buttons button)
        {
            return (PrevPadState.IsButtonUp(button) && CurPadState.IsButtonDown(button));
        }

        public bool RunLeftDown()
        {
            return CurPadState.IsButtonDown(Buttons.LeftThumbstickLeft) || CurKeyState.IsKeyDown(Keys.Left);
        }

        /// <summary>
        /// Pairing this with RunLeftDown lets a caller detect when the direction was just started
        /// or just released.
        /// </summary>
        public bool PrevLeftDown()
        {
            return PrevPadState.IsButtonDown(Buttons.LeftThumbstickLeft) || PrevKeyState.IsKeyDown(Keys.Left);
        }

        public bool RunRightDown()
        {
            return CurPadState.IsButtonDown(Buttons.LeftThumbstickRight) || CurKeyState.IsKeyDown(Keys.Right);
        }

        public bool PrevRightDown()
        {
            return PrevPadState.IsButtonDown(Buttons.LeftThumbstickRight) || PrevKeyState.IsKeyDown(Keys.Right);
        }

        public bool JumpDown()
        {
            return CurPadState.IsButtonDown(Buttons.A) || CurKeyState.IsKeyDown(Keys.Space);
        }

        public bool ConfirmationKeyPressed()
        {
            return HasButtonBeenPressed(Buttons.Start) || HasButtonBeenPressed(Buttons.A) || HasKeyBeenPressed(Keys.Enter) || HasKeyBeenPressed(Keys.Space);
        }

        public bool HasKickKeyBeenPressed()
        {
            return HasButtonBeenPressed(Buttons.RightTrigger) || HasKeyBeenPressed(Keys.LeftShift);
        }

        public bool PauseKeyPressed()
        {
            return HasButtonBeenPressed(Buttons.Start) || HasKeyBeenPressed(Keys.Escape);
        }

        public bool HasBackKeyBeenPressed()
        {
            return HasButtonBeenPressed(Buttons.B) || HasKeyBeenPressed(Keys.Escape);
        }

        public void PlayRumbleEffect(RumbleEffectDescriptor rumble)
        {
            // The request takes the first inactive slot. If all ten are active, it is dropped
            // without notice.
            for (int i = 0; i < rumbleEffects.Count; i++)
            {
                if (!rumbleEffects[i].Active)
                {
                    rumbleEffects[i].Create(rumble);
                    break;
                }
            }
        }

        private void updateRumble(float timeFactor)
        {
            float lowFreq = 0;
            float highFreq = 0;
            for (int i = 0; i < rumbleEffects.Count; i++)
            {
                // Update runs before the Active check, so an effect that expires this frame no
                // longer contributes.
                rumbleEffects[i].Update(timeFactor);
                if (rumbleEffects[i].Active)
                {
                    // Each motor takes the strongest live effect rather than the sum. Slots at
                    // (0.3, 0.8) and (0.6, 0.2) give low 0.6 and high 0.8.
                    lowFreq = Math.Max(lowFreq, rumbleEffects[i].LowFreqIntensity);
                    highFreq = Math.Max(highFreq, rumbleEffects[i].HighFreqIntensity);
                }
            }

            // When no slot is active both values stay 0, which stops the motors.
            GamePad.SetVibration(PlayerWhoPressedStart.Value, lowFreq, highFreq);
        }

        public void CheckWhichPlayerPressedStart()
        {
            PlayerIndex[] playerIndices = new PlayerIndex[] { PlayerIndex.One, PlayerIndex.Two, PlayerIndex.Three, PlayerIndex.Four };
            if (PlayerWhoPressedStart == null)
            {
                // The loop does not break. If several pads hold Start in the same call, the event
                // fires once per pad and the last one in order stays bound.
                foreach (PlayerIndex playerIndex in playerIndices)
                {
                    if (GamePad.GetState(playerIndex).IsButtonDown(Buttons.Start))
                    {
                        PlayerWhoPressedStart = playerIndex;
                        PlayerPressedStart();
                    }
                }
            }
        }

        /// <summary>
        /// After clearing, Update stops polling the pad and rumble until a pad is bound again, so
        /// the bound pad's motors are stopped first.
        /// </summary>
        public void ResetPlayerWhoPressedStart()
        {
            if (PlayerWhoPressedStart != null)
                GamePad.SetVibration(PlayerWhoPressedStart.Value, 0, 0);
            PlayerWhoPressedStart = null;
        }
    }
}
