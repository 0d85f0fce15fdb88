/*
 * Receives Kongregate login and payment messages as JSON strings, decodes them and passes them to
 * static listener delegates; with no listener set, a message is dropped.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class PublishingReceiver : MonoBehaviour
{
    public static Action<Dictionary<string, object>> KongregateLoginListener;
    public static Action<Dictionary<string, object>> KongregatePaymentListener;

    public void KongregateLogin(string info)
    {
        Dictionary<string, object> data = MiniJSON.Json.Deserialize(info) as Dictionary<string, object>;

        if (KongregateLoginListener != null)
        {
            KongregateLoginListener(data);
        }
    }

    public void KongregatePayment(string info)
    {
        // The IAP purchase code sets this listener before a Kongregate purchase and clears it in
        // its own callback.
        if (KongregatePaymentListener != null)
        {
            KongregatePaymentListener(MiniJSON.Json.Deserialize(info) as Dictionary<string, object>);
        }
    }

    public void KongregateLoggedIn()
    {

    }

}
