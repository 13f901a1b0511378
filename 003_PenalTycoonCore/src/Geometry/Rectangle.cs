/*
 * Immutable rectangle of unsigned origin and size, compared by value.
 */
namespace PenalTycoon.Core.Geometry;

public readonly record struct Rectangle(uint X, uint Y, uint Width, uint Height);
