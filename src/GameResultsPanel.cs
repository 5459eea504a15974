/*
 * Results table built from fixed rows, each with a Position value. A finished player fills the row
 * matching their position. Disconnected players fill rows from the bottom upward, marked Offline.
 * Clear resets the disconnect count and hides every row.
 */
using UnityEngine;

public class GameResultsPanel : MonoBehaviour
{
    public Font MyPlayerFont;
    public Font OtherPlayerFont;
    public Color MyPlayerFontColor;
    public Color OtherPlayerFontColor;

    public ResultPositionView[] PositionViews;

    /// <summary>
    /// Counts disconnects since the last Clear, which decides the next Offline row.
    /// </summary>
    private int _offlineCount;

    public void Clear() {
        _offlineCount = 0;
        foreach (var positionView in PositionViews) {
            positionView.Hide();
        }
    }

    public void AddNewPlayer(bool isMine, string nickname, int position, string result) {
        var positionView = FindPositionView(position);
        if (positionView == null) return;
        positionView.Show(nickname, result, isMine, isMine ? MyPlayerFont : OtherPlayerFont, isMine ? MyPlayerFontColor : OtherPlayerFontColor);
    }

    /// <summary>
    /// With 4 rows, the first disconnect fills position 3 and the second fills position 2. Rows are
    /// matched by Position, not by array index, and a missing match shows nothing.
    /// </summary>
    public void DissconnectPlayer(string nickname) {
        _offlineCount++;
        var positionView = FindPositionView(PositionViews.Length - _offlineCount);
        if (positionView == null) return;
        positionView.Show(nickname, "Offline", false, OtherPlayerFont, OtherPlayerFontColor);
    }

    private ResultPositionView FindPositionView(int position) {
        foreach (var positionView in PositionViews) {
            if (positionView.Position == position) {
                return positionView;
            }
        }

        return null;
    }
}
