// Stand-in for the vendor SDK: billing (TJIap, TJ.IAP); every purchase answers unpaid unless a test sets TestPaid.
using System.Collections.Generic;
using TJ.DevKit;
using UnityEngine;

public static class TJIap
{
    /// <summary>Set only by tests: purchases then answer paid.</summary>
    public static bool TestPaid;

    public class Param : TJ.IAP.Param
    {
    }

    public static void Purchase(Param param)
    {
        Debug.Log("[TJIap] purchase " + param.product.name + " " + param.product.price + (TestPaid ? ": paid" : ": unpaid"));
        if (TestPaid)
        {
            param.cbi.Call(EventType.发放奖励);
            param.cbi.Call(EventType.成功);
        }
        else
        {
            param.cbi.Call(EventType.不发奖励);
            param.cbi.Call(EventType.失败);
        }
    }

    /// <summary>Past purchases: there are none.</summary>
    public static void QueryAll(Param param) => param.cbi.Call(EventType.结束, new List<TJ.IAP.Param>());
}

namespace TJ.IAP
{
    public class Product
    {
        public string id;
        public string name;
        public string description;
        public float price;
    }

    public class Param
    {
        public Product product = new Product();
        public Callbacks cbi = new Callbacks();
    }

    public static class Api
    {
        public static void Consume(Param param) => Debug.Log("[TJIap] consume " + param.product.name);
    }
}
