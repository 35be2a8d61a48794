/*
 * A Currency that starts from CurrencyAmounts.initialLives and is reachable through a static
 * instance.
 */
using UnityEngine;
public class LivesController : Currency{
	public static LivesController instance;
	protected override void Awake(){
		// Each Awake overwrites instance, so the most recently woken controller wins.
		instance = this;
		defaultValue = CurrencyAmounts.initialLives;
		base.Awake ();
	}
}
