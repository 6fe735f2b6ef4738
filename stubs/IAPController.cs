// Stand-in for the store: billing is not reached, so every purchase answers unpaid and grants nothing,
// and a restore finds nothing. No key, setting or switch makes it pay.
using UnityEngine;

public class IAPController : MonoBehaviour
{
    public enum NonConsumableProduct
    {
        RemoveAds
    }

    private static IAPController _instance = null;
    public static IAPController SharedInstance
    {
        get
        {
            return _instance;
        }
    }

    private void Awake()
    {
        if (_instance == null)
        {
            _instance = this;
            DontDestroyOnLoad(this.gameObject);
        }
        else
        {
            DestroyImmediate(this.gameObject);
        }
    }

    public void PurchaseNonConsumableProduct(NonConsumableProduct product)
    {
        Debug.Log("IAPController: purchase of " + product + " did not go through (unpaid)");
    }

    public void RestorePurchases()
    {
        Debug.Log("IAPController: nothing restored");
    }
}
