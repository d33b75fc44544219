using System;

namespace Sellerix.Protocol.Http.Client.RequestRunner.Attributes;

/// <summary>
/// Linkers keep whatever carries an attribute of this name, so code reached only by reflection
/// survives trimming.
/// </summary>
public sealed class PreserveAttribute : Attribute
{
}
