using UnityEngine;

/// <summary>
/// A world block with no behaviour of its own beyond WorldBlock.
/// </summary>
public class TerminalBlock : WorldBlock {

}
