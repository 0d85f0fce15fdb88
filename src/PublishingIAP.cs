using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Purchasing;
#if UNITY_IOS
using UnityEngine.Purchasing.Extension;
#endif
using Ralnorex.Paradigm;
using static PublishingEngine;

public class PublishingIAP : StateMachine, IStoreListener
{

    static PublishingIAP _Singleton;
    IStoreController _controller;
    IExtensionProvider _extensions;

    private int _typeId;
    private Product _product;
    private IIAPDelegate _purchaseDelegate;


    public PublishingIAP()
    {
        toState<StateInitializing>();
    }


    public interface IIAPDelegate
    {
        void onFailedToInitialize();
        void onInvalidProduct();
        void onNotInitialized();
        void onProductNotAvailable();
        void onTransactionFailed(string reason);
        void onServerProcessingBegan();
        void onTranscationAlreadyInProgress();
        void onTranscationBegan();
        void onTranscationSuccess();
        void onTranscationEnd();
        void onTransactionPending();
        void onServerSuccess(ServerRequest s);
        void onServerFailed(ServerRequest s);
    }


    static PublishingIAP Singleton
    {
        get
        {
            if (_Singleton == null)
            {
                _Singleton = new PublishingIAP();
            }

            return _Singleton;
        }

    }

    public enum ServerValidation
    {
        None,
        LogOnly,
        Full
    }



    public static PublishingIAP Initialize()
    {
        return Singleton;
    }

    public static void Purchase(int typeId, IIAPDelegate purchaseDelegate)
    {
        Singleton.purchase(typeId, purchaseDelegate);
    }

    public void purchase(int typeId, IIAPDelegate purchaseDelegate)
    {
        _typeId = typeId;
        _purchaseDelegate = purchaseDelegate;

        if (_state is StateInitializing)
        {
            _purchaseDelegate.onNotInitialized();
        }
        else if (_state is StateInitializeFailed)
        {
            _purchaseDelegate.onFailedToInitialize();
        }
        else if (_state is StateReady)
        {
            if(Config.DistributionPlatform == DistributionPlatform.Kongregate || Config.DistributionPlatform == DistributionPlatform.FacebookCanvas)
            {
                toState<StateBuying>();
                return;
            }
            _product = _controller.products.WithID(_typeId.ToString());

            if (_product == null)
            {
                _purchaseDelegate.onInvalidProduct();
            }
            else if (!_product.availableToPurchase)
            {
                _purchaseDelegate.onProductNotAvailable();
            }
            else
            {
                toState<StateBuying>();
            }
        }
        else
        {
            _purchaseDelegate.onTranscationAlreadyInProgress();
        }
    }


    public static string FormattedPrice(int typeId)
    {
        return Singleton.formattedPrice(typeId);

    }
    public string formattedPrice(int typeId)
    {
        if (Config.DistributionPlatform == DistributionPlatform.Kongregate)
        {
            int price = Mathf.CeilToInt(Ralnorex.Paradigm.TypeSelect.Select("iaps", typeId).getFloat("price_usd") * 10);
            return price + " Kreds";
        }
        else if (Config.DistributionPlatform == DistributionPlatform.FacebookCanvas)
        {
            string price = Ralnorex.Paradigm.TypeSelect.Select("iaps", typeId).getString("price_usd");
            return "$" + price + " USD";
        }

        else if (_state is StateReady)
        {

            Product product = _controller.products.WithID(typeId.ToString());
            if (product != null && product.availableToPurchase)
            {
                var md = product.metadata;
                return md.localizedPriceString;

            }
           

        }

        string fallbackPrice = Ralnorex.Paradigm.TypeSelect.Select("iaps", typeId).getString("price_usd");
        return "$" + fallbackPrice + " USD";

    }




    #region interfaceIStoreListener

    public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
    {
        Debug.Log("On initialized!");
        _controller = controller;
        _extensions = extensions;
        toState<StateReady>();
    }

    public void OnInitializeFailed(InitializationFailureReason error)
    {
        Debug.Log("On Init Failed! " + error.ToString());
        toState<StateInitializeFailed>();
    }

    public void OnPurchaseFailed(Product i, PurchaseFailureReason p)
    {
        Debug.Log("On purchase initialized!");

        if (_state is StateBuying)
        {
            (_state as StateBuying).onPurchaseFailed(i, p);




        }
    }

    public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e)
    {
        Debug.Log("On Process!");
        if (_state is StateBuying)
        {
            (_state as StateBuying).onPurchaseSuccess(e);
            return PurchaseProcessingResult.Complete;
        }
        else if (_state is StateReady)
        {
            toState<StateRestoring>();
            return (_state as StateRestoring).setEvent(e);
        }
        return PurchaseProcessingResult.Pending;
    }

    #endregion


    class StateRestoring : State
    {

        public StateRestoring()
        {

        }




        #region publics

        public PurchaseProcessingResult setEvent(PurchaseEventArgs e)
        {
            int typeId = 0;

            if (Config.DistributionPlatform == DistributionPlatform.AppleAppStore)
            {
                typeId = Ralnorex.Paradigm.TypeSelect.Select("iaps").where("itunes_package", e.purchasedProduct.definition.storeSpecificId, "=").first?.id ?? 0;

            }
            else if (Config.DistributionPlatform == DistributionPlatform.GooglePlay)
            {
                typeId = Ralnorex.Paradigm.TypeSelect.Select("iaps").where("play_package", e.purchasedProduct.definition.storeSpecificId, "=").first?.id ?? 0;
            }

            if (typeId == 0)
            {
                toState<StateReady>();
                return PurchaseProcessingResult.Pending;
            }




            if (Config.IAPServerValidation == ServerValidation.None)
            {
                toState<StateReady>();
                return PurchaseProcessingResult.Complete;
            }

            ServerBase.IAPProcess iap = new ServerBase.IAPProcess(e.purchasedProduct.receipt, typeId, afterServerProcess);
            return PurchaseProcessingResult.Complete;
        }


        public void afterServerProcess(ServerRequest s)
        {
            toState<StateReady>();
        }
        #endregion


    }


    class StateInitializeFailed : State
    {
        public StateInitializeFailed()
        {

        }
    }



    class StateInitializing : State
    {
        public StateInitializing()
        {

        }


        public override void enter()
        {

            if (Config.DistributionPlatform == DistributionPlatform.Kongregate || Config.DistributionPlatform == DistributionPlatform.FacebookCanvas)
            {
                toState<StateReady>();
            }
            else
            {
                ConfigurationBuilder builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());

                if (Ralnorex.Paradigm.TypeSelect.Select("iaps") == null)
                {
                    return;
                }


                List<string> googlePlayIDs = new List<string>();
                List<string> itunesIDs = new List<string>();

                foreach (Ralnorex.Paradigm.TypeRow t in TypeSelect.Select("iaps").where("active", 1, "="))
                {
                    IDs selector = new IDs();

                    string itunes = t.getString("itunes_package");
                    string googlePlay = t.getString("play_package");


                    bool shouldAdd = false;
                    if (!itunesIDs.Contains(itunes) && itunes != string.Empty)
                    {
                        shouldAdd = true;
                        itunesIDs.Add(itunes);
                        selector.Add(itunes, new string[] { AppStore.AppleAppStore.ToString() });
                    }
                    if (!googlePlayIDs.Contains(googlePlay) && googlePlay != string.Empty)
                    {
                        shouldAdd = true;
                        googlePlayIDs.Add(googlePlay);
                        selector.Add(googlePlay, new string[] { AppStore.GooglePlay.ToString() });
                    }
                    if (shouldAdd)
                    {
                        builder.AddProduct(t.getString("id"), ProductType.Consumable, selector);
                    }



                }




                UnityPurchasing.Initialize(machine<PublishingIAP>(), builder);

            }
        }




    }



    class StateReady : State
    {
        public StateReady()
        {

        }

    }

    class StateBuying : State
    {


        public StateBuying()
        {

        }

        #region publics

        public override void enter()
        {

            machine<PublishingIAP>()._purchaseDelegate.onTranscationBegan();
            buyProduct();
        }

        #endregion


        #region privates

        public void buyProduct()
        {

            if (Config.DistributionPlatform == DistributionPlatform.Kongregate)
            {
                Application.ExternalCall("buy", machine<PublishingIAP>()._typeId);
                PublishingReceiver.KongregatePaymentListener = kongCallback;
            }
            else if (Config.DistributionPlatform == DistributionPlatform.FacebookCanvas)
            {

                string url = Config.ApiEndpoint;
                string[] urlSplit = url.Split(new string[] { ".com" }, StringSplitOptions.None);
                url = urlSplit[0] + ".com/clients/Facebook/iap.php?p=" + machine<PublishingIAP>()._typeId;

                if (Config.ClientServerRelation == BootStrap.ClientServerRelation.ManyToOne)
                {
                    url += "&subGame=com.ralnorexgames.gamestudio";
                }

                Debug.Log("URL IS " + url);


                Facebook.Unity.FB.Canvas.Pay(url, "purchaseitem", 1, 1, 1, null, null, null, facebookCallback);

            }
            else
            {
                machine<PublishingIAP>()._controller.InitiatePurchase(machine<PublishingIAP>()._product);
            }
        }

        void facebookCallback(Facebook.Unity.IPayResult result)
        {
            IDictionary<string, object> dict = result.ResultDictionary;

            if (dict.ContainsKey("error_code"))
            {

                machine<PublishingIAP>()._purchaseDelegate.onTransactionFailed("Transaction Error");
                machine<PublishingIAP>()._purchaseDelegate.onTranscationEnd();
                toState<StateReady>();
            }
            else if (dict.ContainsKey("status"))
            {
                string outcome = Convert.ToString(dict["status"]);
                if (outcome == "completed")
                {
                    machine<PublishingIAP>()._purchaseDelegate.onTranscationSuccess();
                    toState<StateServerProcessing>().facebookIAP(result);
                }
                else if (outcome == "initiated")
                {
                    machine<PublishingIAP>()._purchaseDelegate.onTransactionPending();
                }

            }
        }

        void kongCallback(Dictionary<string, object> data)
        {
            PublishingReceiver.KongregatePaymentListener = null;


            int success = Convert.ToInt32(data["success"]);
            if (success == 1)
            {
                machine<PublishingIAP>()._purchaseDelegate.onTranscationSuccess();
                toState<StateServerProcessing>().kongIAP(data);
            }
            else
            {
                machine<PublishingIAP>()._purchaseDelegate.onTransactionFailed("Kongregate Error");
                machine<PublishingIAP>()._purchaseDelegate.onTranscationEnd();
                toState<StateReady>();
            }

        }

        public void onPurchaseFailed(Product i, PurchaseFailureReason p)
        {
            machine<PublishingIAP>()._purchaseDelegate.onTransactionFailed(p.ToString());
            machine<PublishingIAP>()._purchaseDelegate.onTranscationEnd();
            toState<StateReady>();



        }
        public void onPurchaseSuccess(PurchaseEventArgs e)
        {
            machine<PublishingIAP>()._purchaseDelegate.onTranscationSuccess();

            toState<StateServerProcessing>().unityIAP(e);



        }



        #endregion

    }





    class StateServerProcessing : State
    {
        public StateServerProcessing()
        {

        }
        public override void enter()
        {

            if (Ralnorex.Paradigm.Paradigm.UsesAuthority(Ralnorex.Paradigm.Paradigm.AuthorityType.Server))
            {
                machine<PublishingIAP>()._purchaseDelegate.onServerProcessingBegan();
            }
        }

        #region publics

        public void unityIAP(PurchaseEventArgs e)
        {

            if (Ralnorex.Paradigm.Paradigm.UsesAuthority(Ralnorex.Paradigm.Paradigm.AuthorityType.Server))
            {
                ServerBase.IAPProcess iap = new ServerBase.IAPProcess(e.purchasedProduct.receipt, machine<PublishingIAP>()._typeId, afterServerProcess);
            }
            else
            {
                end();
            }

        }

        public void kongIAP(Dictionary<string, object> dict)
        {
            if (Ralnorex.Paradigm.Paradigm.UsesAuthority(Ralnorex.Paradigm.Paradigm.AuthorityType.Server))
            {
                ServerBase.IAPProcess iap = new ServerBase.IAPProcess(Helpers.Base64Encode(MiniJSON.Json.Serialize(dict)), machine<PublishingIAP>()._typeId, afterServerProcess);
            }
            else
            {
                end();
            }
        }



        internal void facebookIAP(Facebook.Unity.IPayResult data)
        {
            if (Ralnorex.Paradigm.Paradigm.UsesAuthority(Ralnorex.Paradigm.Paradigm.AuthorityType.Server))
            {
                ServerBase.IAPProcess iap = new ServerBase.IAPProcess(Helpers.Base64Encode(MiniJSON.Json.Serialize(data.ResultDictionary)), machine<PublishingIAP>()._typeId, afterServerProcess);
            }
            else
            {
                end();
            }
        }

        void afterServerProcess(ServerRequest s)
        {
            int success = Convert.ToInt32(s.parsed["code"]);

            if (success != 1)
            {
                machine<PublishingIAP>()._purchaseDelegate.onServerFailed(s);
            }
            else
            {
                machine<PublishingIAP>()._purchaseDelegate.onServerSuccess(s);
            }

            end();

        }

        #endregion



        void end()
        {

            machine<PublishingIAP>()._purchaseDelegate.onTranscationEnd();

            toState<StateReady>();
        }
    }

}
