using System;
using System.IO;
using Peldevio.Monetization.Internal;
using Peldevio.Remoting;
using SimpleJSON;
using UnityEngine;


namespace Peldevio.Monetization
{
    public class PurchasingInventoryProvider
    {
        private static PurchasingInventoryProvider instance; // Singleton

        private const string FirebaseCodeProductFilename = "fourchordsdemo_android_inventory.json";
        private const string CloudStoragePath = "AppResources/Products/";

        private static Inventory currentInventory;

        private System.Action<Inventory> successDelegate;
        private System.Action<InitializationError> failureDelegate;

        private PurchasingInventoryProvider()
        {
        }

        public static PurchasingInventoryProvider Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new PurchasingInventoryProvider();
                    currentInventory = LoadCachedInventory();
                }

                return instance;
            }
        }

        private void OnRemotingStateChanged(RemotingManager.State state)
        {
            #if UNITY_ANDROID
            if (state == RemotingManager.State.Operating)
            {
                Fetch(successDelegate, failureDelegate);
                RemotingManager.OnStateChanged.RemoveListener(OnRemotingStateChanged);
            }
            #endif
        }

        public static void Begin(System.Action<Inventory> success, System.Action<InitializationError> failure)
        {
            Instance.BeginInternal(success, failure);
        }

        private void BeginInternal(System.Action<Inventory> success, System.Action<InitializationError> failure)
        {
            Debug.Log("PurchasingInventoryProvider.Begin()");
            if (RemotingManager.CurrentState == RemotingManager.State.Operating)
            {
                Fetch(success, failure);
            }
            else
            {
                successDelegate = success;
                failureDelegate = failure;
                Debug.Log(RemotingManager.CurrentState);
                RemotingManager.OnStateChanged.AddListener(OnRemotingStateChanged);
            }
        }

        public static void UpdateInventory(System.Action<Inventory> success, System.Action<InitializationError> failure)
        {
            Instance.Fetch(success, failure);
        }

        private void Fetch(System.Action<Inventory> success, System.Action<InitializationError> failure)
        {
            Debug.Log("PurchasingInventoryProvider.Fetch()");
            DownloadInventoryJson(success, failure);
        }

        private void DownloadInventoryJson(System.Action<Inventory> success, System.Action<InitializationError> failure)
        {
            Debug.Log("PurchasingInventoryProvider.DownloadInventoryJSON()");
            
            Inventory inventory = new Inventory();

            #if !UNITY_EDITOR
            string storagePath = CloudStoragePath + FirebaseCodeProductFilename;
            
            RemotingManager.Storage.DownloadText(storagePath).ContinueWith(task =>
            {
                
                var arrRemoteConfigs = task.Result;
                
                var ParseSuccess = ParseInventoryJson(arrRemoteConfigs, inventory);
                
                if (ParseSuccess)
                {
                    CacheInventory(inventory);
                    currentInventory = inventory;
                    Debug.Log("PurchasingInventoryProvider Invoke: success(inventory)");
                    success(inventory);
                }
                else
                {
                    currentInventory = LoadCachedInventory();
                    if (currentInventory != null)
                        success(currentInventory);
                }
                
            });
            #endif
        }

        private static bool ParseInventoryJson(string jsonString, Inventory inventory)
        {
            
            Debug.Log("PurchasingInventoryProvider.ParseInventoryJSON()");
            Debug.Log("Json input to parse:");
            Debug.Log(jsonString);
            
            JSONNode dictionaryFormat = JSON.Parse(jsonString);
            if (dictionaryFormat != null)
            {
                if ((currentInventory == null || dictionaryFormat["version"].AsInt > currentInventory.version) &&
                    dictionaryFormat["products"].Count > 0)
                {
                    inventory.version = dictionaryFormat["version"].AsInt;

                    for (int i = 0; i < dictionaryFormat["products"].Count; i++)
                    {
                        Inventory.InventoryProduct product = new Inventory.InventoryProduct();
                        product.id = dictionaryFormat["products"][i]["id"];
                        product.storeId = dictionaryFormat["products"][i]["storeId"];

                        switch (dictionaryFormat["products"][i]["type"].Value)
                        {
                            case "AutoRenewable":
                                product.type = Inventory.InventoryProduct.Type.AutoRenewable;
                                break;
                            case "Consumable":
                                product.type = Inventory.InventoryProduct.Type.Consumable;
                                break;
                            case "NonConsumable":
                                product.type = Inventory.InventoryProduct.Type.NonConsumable;
                                break;
                        }

                        inventory.products.Add(product);
                    }
                }
                else
                {
                    Debug.Log(
                        "PurchasingInventoryProvider.ParseInventoryJson() \nNo new products or the catalog is older than cached one, aborting parse.");
                    return false;
                }
            }
            else
            {
                Debug.Log("FAIL --!!!-- PurchasingInventoryProvider.ParseInventoryJson()");
                return false;
            }

            return true;
        }

        private static void CacheInventory(Inventory toCache)
        {
            string jsonString = JsonUtility.ToJson(toCache);
            string path = Path.Combine(Application.persistentDataPath, AppSettings.Instance().productName + "CachedInventory.json");
            File.WriteAllText(path, jsonString);
            Debug.Log("PurchaseInventoryProvider.CacheInventory()");
        }

        private static Inventory LoadCachedInventory()
        {
            Debug.Log("PurchaseInventoryProvider.LoadCachedInventory()");

            string path = Path.Combine(Application.persistentDataPath, AppSettings.Instance().productName + "CachedInventory.json");
            if (File.Exists(path))
            {
                string jsonString = File.ReadAllText(path);
                if (!string.IsNullOrEmpty(jsonString))
                {
                    Inventory cached = JsonUtility.FromJson<Inventory>(jsonString);

                    return cached;
                }
            }

            return null;
        }
    }
}
