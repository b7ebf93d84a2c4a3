/*
 * Converts raw RGBA pixel memory, four bytes per pixel, into Unity colors or textures. The cubemap
 * helpers read a buffer of side by six-times-side pixels and give each of the six faces the next
 * side-squared block in order, applying the cubemap after each face.
 */
using System;
using System.Runtime.InteropServices;
using UnityEngine;

public static class TextureExtension {

	private const int BytesPerPixel = 4;
	private const int FaceCount = 6;

	/// <summary>
	/// Each of the six arrays in colorArray goes to the face with the same index, and Apply runs
	/// after every face.
	/// </summary>
	public static void SetVStripImage(this Cubemap cm, Color[][] colorArray, int side) {
		for (int face = 0; face < FaceCount; face++) {
			Color[] faceColors = colorArray[face];
			cm.SetPixels(faceColors, (CubemapFace)face);
			cm.Apply();
		}
	}

	public static Color[][] ToCubemapPixelsByFaces(this IntPtr rgba, int side) {
		if (rgba == IntPtr.Zero) {
			throw new NullReferenceException("calling ToCubemapPixelsByFaces on a null object");
		}

		// With side 4 the buffer is 24 pixels wide, 384 bytes are copied, and face 2 receives
		// source pixels 32 to 47.
		int stripWidth = side * FaceCount;
		int byteCount = side * stripWidth * BytesPerPixel;
		int pixelsPerFace = side * side;

		Color32Bytes pixels = new Color32Bytes();
		pixels.byteArray = new byte[byteCount];
		Marshal.Copy(rgba, pixels.byteArray, 0, byteCount);

		Color[][] faces = new Color[FaceCount][];
		int sourceIndex = 0;
		// sourceIndex is not reset per face, so the faces take consecutive blocks of the buffer.
		for (int face = 0; face < FaceCount; face++) {
			Color[] faceColors = new Color[pixelsPerFace];
			int targetIndex = 0;
			for (int row = 0; row < side; row++) {
				for (int column = 0; column < side; column++) {
					faceColors[targetIndex] = pixels.colors[sourceIndex];
					targetIndex++;
					sourceIndex++;
				}
			}
			faces[face] = faceColors;
		}
		return faces;
	}

	public static Color32[] ToPixels32(this IntPtr rgba, int width, int height) {
		if (rgba == IntPtr.Zero) {
			throw new NullReferenceException("calling ToPixels32 on a null object");
		}

		// A 256 by 128 image copies 131072 bytes and fills 32768 entries, in the same row-major
		// order as the source.
		int byteCount = width * height * BytesPerPixel;

		Color32Bytes pixels = new Color32Bytes();
		pixels.byteArray = new byte[byteCount];
		Marshal.Copy(rgba, pixels.byteArray, 0, byteCount);

		Color32[] result = new Color32[width * height];
		int index = 0;
		for (int row = 0; row < height; row++) {
			for (int column = 0; column < width; column++) {
				result[index] = pixels.colors[index];
				index++;
			}
		}
		return result;
	}

	public static void SetVStripImage(this Cubemap cm, IntPtr rgba, int side) {
		if (cm == null) {
			throw new NullReferenceException("Cubemap is null");
		}
		// A zero pointer leaves the cubemap untouched instead of throwing, unlike the other
		// conversions.
		if (rgba == IntPtr.Zero) {
			return;
		}

		int stripWidth = side * FaceCount;
		int byteCount = side * stripWidth * BytesPerPixel;
		int pixelsPerFace = side * side;

		Color32Bytes pixels = new Color32Bytes();
		pixels.byteArray = new byte[byteCount];
		Marshal.Copy(rgba, pixels.byteArray, 0, byteCount);

		int sourceIndex = 0;
		for (int face = 0; face < FaceCount; face++) {
			Color[] faceColors = new Color[pixelsPerFace];
			int targetIndex = 0;
			for (int row = 0; row < side; row++) {
				for (int column = 0; column < side; column++) {
					faceColors[targetIndex] = pixels.colors[sourceIndex];
					targetIndex++;
					sourceIndex++;
				}
			}
			cm.SetPixels(faceColors, (CubemapFace)face);
			cm.Apply();
		}
	}

	public static void LoadRgbaPtr(this Texture2D tex, IntPtr rgba, int width, int height) {
		if (tex == null) {
			throw new NullReferenceException("Texture2D is null");
		}
		if (rgba == IntPtr.Zero) {
			throw new ArgumentNullException("rgba");
		}
		if (width == 0) {
			throw new ArgumentOutOfRangeException("width");
		}
		if (height == 0) {
			throw new ArgumentOutOfRangeException("height");
		}

		// The byte count handed to LoadRawTextureData is width times height times four, so a 64 by
		// 64 texture loads 16384 bytes.
		int byteCount = width * height * BytesPerPixel;
		tex.LoadRawTextureData(rgba, byteCount);
	}
}
