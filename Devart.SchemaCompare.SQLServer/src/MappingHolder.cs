/*
 * Carries a single IMapping reference for code inside this assembly.
 */
using Devart.Compare;

public sealed class MappingHolder
{
    internal IMapping mapping;
}
