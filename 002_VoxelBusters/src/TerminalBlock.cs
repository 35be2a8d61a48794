/*
 * WorldBlock subclass adding a START block type code of 2.
 */
using UnityEngine;

public class TerminalBlock : WorldBlock {
    public static class TerminalType { public const int START = 2; }

}
