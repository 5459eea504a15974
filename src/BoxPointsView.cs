/*
 * Currency view that also fills a progress bar with box points.
 */
using UnityEngine.UI;

public class BoxPointsView : CurrencyView
{
    public Slider ProgressBar;
    public float MaxValue = 4f;
    
    public override void UpdateAmount(int amount)
    {
        Amount.text = amount.ToString();
        // Float division fills the bar by amount / MaxValue, so 3 points with the default of 4
        // gives 0.75.
        ProgressBar.value = amount / MaxValue;
    }
}
