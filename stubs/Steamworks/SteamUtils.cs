// Local stand-in for Steamworks.NET's SteamUtils, written from the game's callers. The stand-in has no
// big-picture overlay and no images, so it answers as a client without them: the gamepad text entry does
// not open, and no image has a size or pixels.
namespace Steamworks {
	public static class SteamUtils {
		public static bool ShowGamepadTextInput(EGamepadTextInputMode eInputMode, EGamepadTextInputLineMode eLineInputMode, string pchDescription, uint unCharMax, string pchExistingText) {
			LocalClient.EnsureInit();
			return false;
		}

		public static bool GetEnteredGamepadTextInput(out string pchText, uint cchText) {
			LocalClient.EnsureInit();
			pchText = "";
			return false;
		}

		public static bool GetImageSize(int iImage, out uint pnWidth, out uint pnHeight) {
			LocalClient.EnsureInit();
			pnWidth = 0;
			pnHeight = 0;
			return false;
		}

		public static bool GetImageRGBA(int iImage, byte[] pubDest, int nDestBufferSize) {
			LocalClient.EnsureInit();
			return false;
		}
	}
}
