/*
 * Declares two internal string constants and no behavior.
 */
using System;

internal class VellaLix_ProcessedByFody
{
    internal const String FodyVersion = "6.9.2.0";
    internal const String Costura = "6.0.0";
}
