/*
 * On Awake, builds an IAPController and publishes it as IAPController.instance.
 */
using UnityEngine;

public class IAPInitializer : MonoBehaviour
{
    IAPController iapController;

    private void Awake()
    {
        iapController = new IAPController();
        IAPController.instance = iapController;
    }
}
