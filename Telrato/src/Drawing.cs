/*
 * Holds the loader delegates through which physics code gets textures, streams, sounds and
 * directory listings, and the layer enumeration objects are drawn under, with the text each layer
 * takes in XML.
 */
namespace Telrato
{
	using Microsoft.Xna.Framework.Audio;
	using Microsoft.Xna.Framework.Graphics;
	using System;
	using System.Collections.Generic;
	using System.Xml.Serialization;

	/// <summary>
	/// Each delegate starts null and must be assigned by the caller before PhysicsSystem or
	/// FinishLoading invokes it; paths are passed to it unchanged.
	/// </summary>
	public class ResourceLoadFuncs
	{
		public Func<string, Texture2D> LoadTexture
		{
			get;
			set;
		}

		public Func<string, System.IO.Stream> LoadStream
		{
			get;
			set;
		}

		public Func<string, Cue> LoadSound
		{
			get;
			set;
		}

		public Func<string, IEnumerable<string>> EnumerateDirectories
		{
			get;
			set;
		}

		public Func<string, IEnumerable<string>> EnumerateFiles
		{
			get;
			set;
		}

		public ResourceLoadFuncs()
		{
		}
	}

	public enum DrawingOrder
	{
		[XmlEnum("background--")]
		EvenMoreBackground,
		[XmlEnum("background-")]
		MoreBackground,
		[XmlEnum("background_")]
		AlmostMoreBackground,
		[XmlEnum("blood")]
		BloodAndMoles,
		[XmlEnum("background")]
		Background,
		[XmlEnum("foreground")]
		Foreground,
		[XmlEnum("water")]
		Water,
		[XmlEnum("foreground+")]
		MoreForeground,
		[XmlEnum("foreground++")]
		EvenMoreForeground,
		[XmlEnum("lightEffect")]
		LightEffect,
		[XmlEnum("fogParticles")]
		FogParticles
	}
}
