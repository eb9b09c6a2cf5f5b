using System;
using System.IO;
using Microsoft.Xna.Framework.Storage;

namespace DorneMex
{
	/// <summary>
	/// Static wrapper over one StorageDevice and one open StorageContainer; every file operation is
	/// a no-op, false or exception when no device is set or storage is unavailable.
	/// </summary>
	public static class Storage
	{
		/// <summary>
		/// Occurs when an error occurs while using StorageDevice.
		/// This can be the listener's way to check for device disconnects or similar.
		/// </summary>
		public static event Action StorageError = delegate { };

		public static event Action<StorageDevice> ActiveStorageDeviceDisconnected = delegate { };

		public static bool StorageAvailable { get; private set; }

		private static StorageContainer currentContainer;
		private static StorageDevice storageDevice;

		/// <summary>
		/// Disposes handles on the storage device and container.
		/// </summary>
		public static void Reset()
		{
			// Only clears state when a container was opened, also one of a device that has since
			// disconnected; a device set without a container stays set.
			if (currentContainer != null)
			{
				currentContainer.Dispose();
				currentContainer = null;
				storageDevice = null;
				StorageAvailable = false;
			}
		}

		public static void OnStorageDeviceChanged(object sender, EventArgs e)
		{
			if (storageDevice == null)
			{
				StorageAvailable = false;
				return;
			}

			// A reconnect of the same device makes storage available again without reopening the
			// container.
			if (!StorageAvailable && storageDevice != null && storageDevice.IsConnected)
				StorageAvailable = true;
			// Raises the disconnect event once per transition, since StorageAvailable is cleared
			// before the next check.
			if (StorageAvailable && !storageDevice.IsConnected)
			{
				StorageAvailable = false;
				ActiveStorageDeviceDisconnected(storageDevice);
			}
		}

		/// <summary>
		/// Sets the active StorageDevice to a new one.
		/// </summary>
		/// <param name="device">StorageDevice to set Storage API to.</param>
		/// <param name="containerName">Name of the container on the StorageDevice to use. Can be any string; 
		/// a container will automatically be created if one with this name doesn't exist on the device.</param>
		/// <param name="onDone">Action to execute once configuration is done  (device is ready for write/read).</param>
		public static void SetActiveDevice(StorageDevice device, string containerName, Action onDone)
		{
			// The container of the device before is disposed; storage is unavailable until the
			// new container opens, and stays so for a null device or a thrown exception.
			Reset();
			StorageAvailable = false;

			try
			{
				storageDevice = device;

				if (device != null)
				{
					storageDevice.BeginOpenContainer(
						containerName,
						ar =>
						{
							try
							{
								currentContainer = storageDevice.EndOpenContainer(ar);
								StorageAvailable = true;
							}
							catch (InvalidOperationException)
							{
								storageDevice = null;
								currentContainer = null;
								StorageAvailable = false;
								StorageError();
							}

							// Runs even when opening failed, so onDone must check StorageAvailable
							// or the device rather than assume success.
							onDone();
						},
						null);
				}
			}
			catch (InvalidOperationException)
			{
				storageDevice = null;
				currentContainer = null;
				StorageAvailable = false;
				StorageError();
			}
		}

		/// <summary>
		/// Saves text to a file, overwriting if file already exists.
		/// Will gently fail if StorageDevice isn't set.
		/// </summary>
		/// <param name="fileName">File name to save to.</param>
		/// <param name="content">Data to save.</param>
		public static void Save(string fileName, string content)
		{
			// A failed write raises StorageError and keeps the device.
			if (storageDevice != null && StorageAvailable)
				try
				{
					// Every container access locks on the type, serializing calls made from the
					// async open callback and other threads.
					lock (typeof(Storage))
						writeText(fileName, content);
				}
				catch (InvalidOperationException)
				{
					storageDevice = null;
					StorageError();
				}
				catch (IOException)
				{
					StorageError();
				}
		}

		public static void CreateDirectory(string dirName)
		{
			if (storageDevice != null && StorageAvailable)
				lock (typeof(Storage))
					try
					{
						currentContainer.CreateDirectory(dirName);
					}
					catch (InvalidOperationException)
					{
						storageDevice = null;
						StorageError();
					}
		}

		public static bool FileExists(string fileName)
		{
			return checkExistence(fileName, ExistenceCheck.File);
		}

		public static bool DirectoryExists(string dirName)
		{
			return checkExistence(dirName, ExistenceCheck.Directory);
		}

		public static string Load(string fileName)
		{
			// Unlike Save and FileExists, Load throws when storage is unavailable; callers should
			// check FileExists first.
			if (storageDevice == null || !StorageAvailable)
				throw new InvalidOperationException();

			lock (typeof(Storage))
				try
				{
					return readAllText(fileName);
				}
				catch (InvalidOperationException)
				{
					storageDevice = null;
					StorageError();
					// Rethrown after clearing the device, so callers see the failure and listeners
					// are notified.
					throw;
				}
		}

		private enum ExistenceCheck
		{
			File,
			Directory
		}

		private static bool checkExistence(string fileName, ExistenceCheck type)
		{
			if (storageDevice == null || !StorageAvailable)
				return false;

			try
			{
				lock (typeof(Storage))
					if (type == ExistenceCheck.File)
						return currentContainer.FileExists(fileName);
					else
						return currentContainer.DirectoryExists(fileName);
			}
			catch (InvalidOperationException)
			{
				storageDevice = null;
				StorageError();
				return false;
			}
		}

		/// <summary>
		/// Loads a file and returns its contents.
		/// </summary>
		/// <param name="fileName">Name of File with contents</param>
		/// <returns>File contents in a string.</returns>
		private static string readAllText(string fileName)
		{
			using (var stream = currentContainer.OpenFile(fileName, FileMode.Open))
				using (var sr = new StreamReader(stream))
				{
					// The first line is the stored hash; everything after it is the content.
					string origHash = sr.ReadLine();
					string contents = sr.ReadToEnd();

					string hash = createHash(contents);
					// A mismatch throws IOException, which Load passes on unchanged without
					// clearing the device.
					if (origHash != hash)
						throw new IOException();

					return contents;
				}
		}

		/// <summary>
		/// Writes content to a file, preceded by a line holding its hash.
		/// </summary>
		/// <param name="fileName">Name of File to be saved to.</param>
		/// <param name="content">The Content to be saved.</param>
		private static void writeText(string fileName, string content)
		{
			using (var stream = currentContainer.OpenFile(fileName, FileMode.Create))
				using (var sw = new StreamWriter(stream))
				{
					string hash = createHash(content);
					// WriteLine adds a newline after the hash, which ReadLine strips, so ReadToEnd
					// gets exactly the written content.
					sw.WriteLine(hash);

					sw.Write(content);
				}
		}

		private static string createHash(string text)
		{
			// A CRC-32 of the text's UTF-8 bytes: unlike string.GetHashCode, which .NET randomizes
			// per process, it is the same in every run.
			using (var bytes = new MemoryStream(System.Text.Encoding.UTF8.GetBytes(text)))
				return new ionic.utils.zip.CRC32().GetCrc32(bytes).ToString();
		}
	}
}
