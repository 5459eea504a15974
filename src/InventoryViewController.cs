/*
 * Shows the player's currency amounts in a fixed set of views, matched by currency type.
 * SetupCurrencies sets both icon and amount, while UpdateCurrencies changes amounts only, so setup
 * must run first for icons to appear. Awake publishes the instance as a static reference.
 */
using System.Collections.Generic;
using UnityEngine;

public class InventoryViewController : MonoBehaviour
{
    public static InventoryViewController Instance;

    public CurrencyView[] CurrencyViews;

    private void Awake()
    {
        Instance = this;
    }

    public void SetupCurrencies(List<PlayerCurrency> currencies)
    {
        var playerManager = GameManager.Instance.PlayerManager;
        foreach (var playerCurrency in currencies)
        {
            // Currencies that have no matching view are skipped.
            var view = FindCurrencyView(playerCurrency.CurrencyType);
            if (view != null)
            {
                var currencyConfig = playerManager.GetCurrencyConfig(playerCurrency.CurrencyType);
                view.SetData(currencyConfig.Icon, playerCurrency.Amount);
            }
        }
    }

    public void UpdateCurrencies(List<PlayerCurrency> currencies)
    {
        foreach (var playerCurrency in currencies)
        {
            var view = FindCurrencyView(playerCurrency.CurrencyType);
            if (view != null)
            {
                view.UpdateAmount(playerCurrency.Amount);
            }
        }
    }

    private CurrencyView FindCurrencyView(CurrencyType currencyType)
    {
        // Linear scan; if two views share a type, the first one wins, and null is returned when
        // none match.
        foreach (var currencyView in CurrencyViews)
        {
            if (currencyView.CurrencyType == currencyType)
            {
                return currencyView;
            }
        }

        return null;
    }
}
