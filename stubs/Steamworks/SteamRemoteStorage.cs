// Local stand-in for Steamworks.NET's SteamRemoteStorage, written from the game's callers (src/Save.cs,
// which keeps its save games here). Each user's files are kept in the stand-in's folder under
// remote/<user id>/; a name such as "Saves\save0.sav" is one flat name, stored escaped
// ("Saves%5Csave0.sav") and listed back exactly as written. Writes replace a file whole, atomically.
using System;
using System.Collections.Generic;
using System.IO;

namespace Steamworks {
	public static class SteamRemoteStorage {
		private static readonly object s_Sync = new object();

		private static string Folder {
			get { return Path.Combine(LocalClient.Root, "remote", LocalClient.UserId.ToString()); }
		}

		private static string PathOf(string pchFile) {
			return Path.Combine(Folder, LocalFiles.EscapeName(pchFile));
		}

		public static bool FileWrite(string pchFile, byte[] pvData, int cubData) {
			LocalClient.EnsureInit();
			if (string.IsNullOrEmpty(pchFile) || cubData < 0 || cubData > pvData.Length) {
				return false;
			}
			byte[] data = new byte[cubData];
			Array.Copy(pvData, data, cubData);
			lock (s_Sync) {
				LocalFiles.WriteAtomic(PathOf(pchFile), data);
			}
			return true;
		}

		// The file is written before this returns; nothing in the game waits for the call's result.
		public static SteamAPICall_t FileWriteAsync(string pchFile, byte[] pvData, uint cubData) {
			LocalClient.EnsureInit();
			if (!FileWrite(pchFile, pvData, (int)cubData)) {
				return SteamAPICall_t.Invalid;
			}
			return CallbackQueue.NewCall();
		}

		public static int FileRead(string pchFile, byte[] pvData, int cubDataToRead) {
			LocalClient.EnsureInit();
			byte[] data;
			lock (s_Sync) {
				try {
					data = File.ReadAllBytes(PathOf(pchFile));
				}
				catch (IOException) {
					return 0;
				}
			}
			int count = Math.Min(data.Length, Math.Min(cubDataToRead, pvData.Length));
			Array.Copy(data, pvData, count);
			return count;
		}

		public static bool FileExists(string pchFile) {
			LocalClient.EnsureInit();
			return !string.IsNullOrEmpty(pchFile) && File.Exists(PathOf(pchFile));
		}

		public static bool FileDelete(string pchFile) {
			LocalClient.EnsureInit();
			lock (s_Sync) {
				if (string.IsNullOrEmpty(pchFile) || !File.Exists(PathOf(pchFile))) {
					return false;
				}
				File.Delete(PathOf(pchFile));
			}
			return true;
		}

		public static int GetFileSize(string pchFile) {
			LocalClient.EnsureInit();
			FileInfo info = new FileInfo(PathOf(pchFile));
			return info.Exists ? (int)info.Length : 0;
		}

		public static int GetFileCount() {
			LocalClient.EnsureInit();
			return ListFiles().Count;
		}

		// Files are listed by name, in ordinal order.
		public static string GetFileNameAndSize(int iFile, out int pnFileSizeInBytes) {
			LocalClient.EnsureInit();
			List<string> files = ListFiles();
			if (iFile < 0 || iFile >= files.Count) {
				pnFileSizeInBytes = 0;
				return "";
			}
			pnFileSizeInBytes = GetFileSize(files[iFile]);
			return files[iFile];
		}

		private static List<string> ListFiles() {
			List<string> names = new List<string>();
			if (Directory.Exists(Folder)) {
				foreach (string path in Directory.GetFiles(Folder)) {
					string fileName = Path.GetFileName(path);
					if (!fileName.StartsWith(".")) {
						names.Add(LocalFiles.UnescapeName(fileName));
					}
				}
			}
			names.Sort(string.CompareOrdinal);
			return names;
		}
	}
}
