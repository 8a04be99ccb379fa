/*
 * DoIt posts the sku, token and transaction id as JSON to /pay/check. A confirmation grants
 * whatever donat pack and offer match the sku, then saves the profile. A refusal only logs. Either
 * answer closes the waiting_payment screen.
 */
using System;
using System.Collections.Generic;
using CmdNet;
using UnityEngine;
using UnityEngine.Purchasing;

/// <summary>
/// The purchase check: the store's receipt goes to the game server, and only when the server confirms it is
/// the bought product (a donat pack or an offer) granted.
/// </summary>
public class CmdPayChecker
{
    [Serializable]
    private class PayCheckModel
    {
        /// <summary>
        /// JsonUtility writes these fields under their own names, so these names are the JSON keys
        /// the server reads.
        /// </summary>
        public string sku;
        public string token;
        public string transactionId;
    }

    private readonly PayCheckModel _model;

    public CmdPayChecker(string sku, string token, string transactionId, PurchaseEventArgs args)
    {
        _model = new PayCheckModel { sku = sku, token = token, transactionId = transactionId };
    }

    public void DoIt()
    {
        Net.Send("POST", "/pay/check", JsonUtility.ToJson(_model), true, false, OnConfirmed, OnRefused);
    }

    private void OnConfirmed(string answer)
    {
        // A sku may match both a donat pack and an offer. Each match is granted on its own.
        DbDonat donat = DataStorage.Donat.Find(x => x.Sku == _model.sku);
        if (donat != null)
        {
            if (donat.Reward != null)
            {
                foreach (DbRes res in donat.Reward.Res)
                {
                    DataStorage.User.GainReward(res.Id, res.Val);
                }
            }
            if (donat.VipTime > 0)
            {
                DataStorage.User.AddVip(donat.VipTime, 0);
            }
        }
        DbOffers offer = DataStorage.Offers.Find(x => x.Sku == _model.sku);
        if (offer != null)
        {
            foreach (DbRes res in offer.Resources)
            {
                DataStorage.User.GainReward(res.Id, res.Val);
            }
            // The offer is marked used by its index in DataStorage.Offers, so UsedOffers must
            // follow the same order.
            DataStorage.User.UsedOffers[DataStorage.Offers.IndexOf(offer)] = true;
        }
        // The profile is saved even when the sku matches nothing.
        DataStorage.User.SaveGame();
        HideWaiting();
    }

    private void OnRefused(List<int> errors)
    {
        Debug.Log("purchase not confirmed: " + _model.sku);
        HideWaiting();
    }

    private static void HideWaiting()
    {
        if (ScreenManager.CurManager != null)
        {
            // Called on both answers, so the waiting screen closes either way. It is skipped when
            // no screen manager exists.
            ScreenManager.CurManager.GetScreen("waiting_payment").Visible = false;
        }
    }
}
