using System;
using System.Runtime.InteropServices;

namespace PenalTycoon.Core.TextureAtlasSupport;

/// <summary>
/// Represents a raw image with RGBA pixel data.
/// </summary>
[StructLayout(LayoutKind.Auto)]
public struct RawImage : IEquatable<RawImage>
{
    /// <summary>
    /// The width of the image in pixels.
    /// </summary>
    public readonly uint Width;

    /// <summary>
    /// The height of the image in pixels.
    /// </summary>
    public readonly uint Height;

    /// <summary>
    /// The pixel data of the image in RGBA format.
    /// </summary>
    public readonly byte[] Pixels;

    private readonly Lazy<uint> _pixelsHashCode;

    /// <summary>
    /// Initializes a new instance of the <see cref="RawImage"/> struct.
    /// </summary>
    /// <param name="width">The width of the image.</param>
    /// <param name="height">The height of the image.</param>
    /// <param name="pixels">The pixel data of the image.</param>
    /// <exception cref="ArgumentNullException">Thrown when pixels is null.</exception>
    /// <exception cref="ArgumentException">Thrown when pixel data length doesn't match dimensions.</exception>
    public RawImage(uint width, uint height, byte[] pixels)
    {
        // A struct constructor must assign every field before this can be used to build the
        // delegate below.
        _pixelsHashCode = null!;
        Width = width;
        Height = height;
        Pixels = pixels ?? throw new ArgumentNullException(nameof(pixels));

        if (pixels.Length != width * height * 4)
        {
            throw new ArgumentException("Pixel data length does not match dimensions", nameof(pixels));
        }

        // The delegate boxes a copy of this struct as it is now, so Pixels must already be
        // assigned; the hash is then computed once, on first use, and shared by every copy.
        _pixelsHashCode = new Lazy<uint>(ComputePixelsHashCode);
    }

    /// <summary>
    /// Extracts a sub-image from this image.
    /// </summary>
    /// <param name="x">The x-coordinate of the top-left corner of the sub-image.</param>
    /// <param name="y">The y-coordinate of the top-left corner of the sub-image.</param>
    /// <param name="width">The width of the sub-image.</param>
    /// <param name="height">The height of the sub-image.</param>
    /// <returns>A new <see cref="RawImage"/> representing the sub-image.</returns>
    /// <exception cref="ArgumentOutOfRangeException">Thrown when the sub-image region is outside the bounds of the source image.</exception>
    public RawImage GetSubImage(uint x, uint y, uint width, uint height)
    {
        if (x + width > Width || y + height > Height)
        {
            throw new ArgumentOutOfRangeException("Sub-image region is outside bounds of the source image.");
        }

        var croppedData = new byte[width * height * 4];
        var rowLengthInBytes = width * 4;
        for (uint i = 0; i < height; i++)
        {
            // Byte offset of row y + i at column x, four bytes per pixel; for Width 10, x 2, y 1,
            // row 0 starts at byte 48.
            var sourceImagePos = ((y + i) * Width + x) * 4;
            var subImagePos = i * rowLengthInBytes;
            Array.Copy(Pixels, sourceImagePos, croppedData, subImagePos, rowLengthInBytes);
        }
        return new(width, height, croppedData);
    }

    /// <inheritdoc />
    public bool Equals(RawImage other)
    {
        // The cached hashes are compared first so most unequal images are rejected before the full
        // byte comparison.
        return
            Width == other.Width &&
            Height == other.Height &&
            _pixelsHashCode.Value == other._pixelsHashCode.Value &&
            Pixels.AsSpan().SequenceEqual(other.Pixels);
    }

    /// <inheritdoc />
    public override bool Equals(object? obj)
    {
        if (obj is RawImage other)
            return Equals(other);
        return false;
    }

    /// <inheritdoc />
    public override int GetHashCode()
    {
        // The shift binds before XOR, so Height is shifted by 3 before mixing.
        return ((int)Width ^ (int)Height << 3) * 31 ^ (int)_pixelsHashCode.Value;
    }

    /// <summary>
    /// Computes the hash code for the pixel data.
    /// </summary>
    /// <returns>The computed hash code.</returns>
    private uint ComputePixelsHashCode()
    {
        uint hashCode = 0;
        for (int i = 0; i < Pixels.Length; i++)
        {
            // Multiplication binds tighter than XOR; the hash depends on byte order, and empty
            // pixel data hashes to 0.
            hashCode = hashCode * 31 ^ Pixels[i];
        }

        return hashCode;
    }
}
