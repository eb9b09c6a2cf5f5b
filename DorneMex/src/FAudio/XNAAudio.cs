/*
 * Wraps XACT audio. A lazily created singleton owns the engine, the wave and sound banks, and one
 * listener. Each XNASoundSource pairs a cue with its own emitter, which is positioned against that
 * shared listener. Init must run before any other member, because the engine, banks and listener
 * stay null until then. Positions and velocities are given in world units and divided by
 * DistanceScale, so a position of 250 becomes 2.5 in audio space.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;

namespace DorneMex.FAudio
{
	public class XNAAudio
	{
		public const float DistanceScale = 100f;
		private static XNAAudio inst = null;
		public static XNAAudio Instance
		{
			get
			{
				return inst ?? (inst = new XNAAudio());
			}
		}
		
		WaveBank waveBank;
		SoundBank soundBank;
		
		public AudioEngine AudioEngine { get; private set; }
		internal AudioListener Listener { get; private set; }

		public void Init()
		{
			AudioEngine = new AudioEngine("Content/audio.xgs");        
			waveBank = new WaveBank(AudioEngine, "Content/sounds.xwb");
			soundBank = new SoundBank(AudioEngine, "Content/sounds.xsb");
			Listener = new AudioListener();
			Listener.Forward = new Vector3(0, 0, 1);
			Listener.Up = new Vector3(0, -1, 0);
		}

		public void SetListenerPosition(float posX, float posY, float posZ)
		{
			Listener.Position = new Vector3(posX, posY, posZ) / DistanceScale;
		}

		public void SetListenerVelocity(float velX, float velY, float velZ)
		{
			Listener.Velocity = new Vector3(velX, velY, velZ) / DistanceScale;
		}

		public void Update()
		{            
			AudioEngine.Update();
		}

		public void PlaySound(string name)
		{
			soundBank.GetCue(name).Play();
		}

		public Cue GetCue(string name)
		{
			return soundBank.GetCue(name);
		}
	}

	public class XNASoundSource
	{
		AudioEmitter emitter;
		Cue inst = null;

		public float PosX { get; private set; }
		public float PosY { get; private set; }
		public float PosZ { get; private set; }
		public float VelX { get; private set; }
		public float VelY { get; private set; }
		public float VelZ { get; private set; }

		public XNASoundSource() 
		{ 
			emitter = new AudioEmitter();
		}

		/// <summary>
		/// Stores the unscaled coordinates and moves the emitter. The 3D settings are reapplied to
		/// the current cue only while that cue is playing.
		/// </summary>
		public void Update(float posX, float posY, float posZ)
		{
			PosX = posX;
			PosY = posY;
			PosZ = posZ;
			emitter.Position = new Vector3(posX, posY, posZ) / XNAAudio.DistanceScale;
			if (inst != null && inst.IsPlaying)
				inst.Apply3D(XNAAudio.Instance.Listener, emitter);
		}

		public void SetVelocity(float velX, float velY, float velZ)
		{
			VelX = velX;
			VelY = velY;
			VelZ = velZ;
			emitter.Velocity = new Vector3(velX, velY, velZ) / XNAAudio.DistanceScale;
		}

		public void PlaySound(string name) 
		{ 
			PlaySound(XNAAudio.Instance.GetCue(name)); 
		}

		/// <summary>
		/// Replaces the tracked cue, so later calls to Stop, Pause and Resume affect only this one.
		/// The 3D settings are applied before Play so the cue starts at the emitter's position.
		/// </summary>
		public void PlaySound(Cue cue)
		{
			inst = cue;
			cue.Apply3D(XNAAudio.Instance.Listener, emitter);
			cue.Play();
		}

		public void Stop()
		{
			if (inst != null && inst.IsPlaying)
				inst.Stop(AudioStopOptions.Immediate);
		}

		public void Pause()
		{
			if (inst != null && inst.IsPlaying)
				inst.Pause();
		}

		public void Resume()
		{
			if (inst != null && inst.IsPaused)
				inst.Resume();
		}
	}
}
