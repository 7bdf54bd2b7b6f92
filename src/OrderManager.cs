/*
 * Tracks payment orders by id in a static dictionary and asks the game server for an order's data.
 * CreateOrder registers an order as Paid, replacing any earlier order with the same id. Fetch is a
 * coroutine that queries the server once. On success it marks the order Fetched, applies the
 * returned user data and raises RMB_CHARGE_EVENT; on a transport error it marks the order
 * FetchHttpError. A server error leaves the order Paid, so IsOrderFetched stays false and Fetch
 * can be run again later.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using NetworkFrame;
using UnityEngine;
using GameCore;

/// <summary>
/// 订单管理
/// </summary>
public class OrderManager
{
    /// <summary>
    /// Public and static, keyed by order id; all lookups below read from this shared dictionary.
    /// </summary>
    public static Dictionary<string, Order> dic = new Dictionary<string, Order>();


    /// <summary>
    /// 生成订单
    /// </summary>
    public static Order CreateOrder(string orderId)
    {
        Order order = new Order();
        order.id = orderId;
        order.status = OrderStatus.Paid;
        // Indexer assignment overwrites an existing entry with the same id instead of throwing.
        dic[orderId] = order;
        return order;
    }


    /// <summary>
    /// 去服务器查询订单
    /// </summary>
    public static IEnumerator Fetch(Order order)
    {
        Debug.Log("[OrderManager] Fetch: " + order.id);
        NetworkArgument orderArgs = new NetworkArgument();
        // The request carries the session cookie as "$id" and the order id as "id".
        orderArgs.AddParam("$id", (string)GameInfo.Cookie);
        orderArgs.AddParam("id", order.id);

        // Every branch ends in break, so each Fetch call sends exactly one request; any retry
        // comes from calling Fetch again.
        while (true)
        {
            // 查询服务器订单
            GameRequest request = new GameRequest(NetworkCmd.NC_MSG_PAYMENT_ORDER_DATA, orderArgs, false);
            yield return request;

            if (request.httpError)
            {
                Debug.Log("[OrderManager] Fetch Order HttpError! break!");
                order.status = OrderStatus.FetchHttpError;
                break;
            }
            else if (request.error != null)
            {
                // The status is left unchanged here, so an order that was Paid stays Paid.
                Debug.Log("[OrderManager] Fetch Order error, server order not exists, maybe not create yet, try later...");
                break;
            }
            else
            {
                Debug.Log("[OrderManager] Fetched order: " + order.id);
                order.status = OrderStatus.Fetched;
                // User data is synced before the event is sent, so RMB_CHARGE_EVENT listeners see
                // the updated values.
                GameCore.GameInfo.SyncUserDataAndShow(request.response.cache, true, string.Empty);
                Single<GameCore.EventManager>.Instance.SendEvent("RMB_CHARGE_EVENT");
                break;
            }
        }
    }




    /// <summary>
    /// 订单是否存在
    /// </summary>
    public static bool IsOrderExsists(string id)
    {
        return dic.ContainsKey(id);
    }

    /// <summary>
    ///  订单是否已拉取
    /// </summary>
    public static bool IsOrderFetched(string id)
    {
        // An unknown id gives false instead of throwing.
        Order order = TryGetOrder(id);
        if (order == null)
        {
            return false;
        }

        return order.status == OrderStatus.Fetched;
    }

    /// <summary>
    /// 获取订单
    /// </summary>
    public static Order TryGetOrder(string id)
    {
        Order o;
        // TryGetValue leaves o null when the id is absent, so unknown ids return null.
        dic.TryGetValue(id, out o);
        return o;
    }
}

/// <summary>
/// 订单
/// </summary>
public class Order
{
    /// <summary>
    /// ID
    /// </summary>
    public string id;

    /// <summary>
    /// 订单状态
    /// </summary>
    public OrderStatus status;


}
