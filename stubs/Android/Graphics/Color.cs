// Stand-in for .NET for Android's Android.Graphics.Color struct (ARGB value, named colours as in System.Drawing).
using System;

namespace Android.Graphics
{
    public struct Color : IEquatable<Color>
    {
        readonly int argb;

        public Color(int argb) { this.argb = argb; }
        public Color(int r, int g, int b, int a) { argb = (a & 0xff) << 24 | (r & 0xff) << 16 | (g & 0xff) << 8 | (b & 0xff); }

        public byte A => (byte)(argb >> 24);
        public byte R => (byte)(argb >> 16);
        public byte G => (byte)(argb >> 8);
        public byte B => (byte)argb;

        public static Color Argb(int alpha, int red, int green, int blue) => new Color(red, green, blue, alpha);

        public static implicit operator int(Color c) => c.argb;

        public bool Equals(Color other) => argb == other.argb;
        public override bool Equals(object obj) => obj is Color c && c.argb == argb;
        public override int GetHashCode() => argb;
        public override string ToString() => $"Color [A={A}, R={R}, G={G}, B={B}]";

        static Color Of(uint argb) => new Color(unchecked((int)argb));
        public static Color Transparent => Of(0x00FFFFFF);
        public static Color Black => Of(0xFF000000);
        public static Color White => Of(0xFFFFFFFF);
        public static Color Green => Of(0xFF008000);
        public static Color DarkGreen => Of(0xFF006400);
        public static Color Blue => Of(0xFF0000FF);
        public static Color Yellow => Of(0xFFFFFF00);
        public static Color Gray => Of(0xFF808080);
        public static Color DimGray => Of(0xFF696969);
        public static Color LightGray => Of(0xFFD3D3D3);
    }
}
