/*
 * Places a byte array reference and a Color32 array reference at the same offset, so one array
 * object can be read through either field.
 */
using System.Runtime.InteropServices;
using UnityEngine;

[StructLayout(LayoutKind.Explicit)]
public struct Color32Bytes
{
    [FieldOffset(0)]
    public byte[] byteArray;
    [FieldOffset(0)]
    public Color32[] colors;
}
