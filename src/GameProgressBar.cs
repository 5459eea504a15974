/*
 * Vertical race progress bar with one icon per player, placed between Top and Bottom according to
 * progress from 0 to 1. The local player's icon is enlarged, drawn on top and can show a race
 * position. Other icons hide their position text. Icons are looked up by player id, and Clear
 * destroys them all.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class GameProgressBar : MonoBehaviour {
    public PlayerProgressIcon LocalPlayerProgressIconPrefab;
    public PlayerProgressIcon OtherPlayerProgressIconPrefab;
    public Transform Top;
    public Transform Bottom;

    public Transform Container;
    
    /// <summary>
    /// _icons exists for Clear and the dictionary for lookup by id. A repeated id replaces the
    /// dictionary entry, but both icons stay in _icons, so Clear still destroys both.
    /// </summary>
    private readonly List<PlayerProgressIcon> _icons = new List<PlayerProgressIcon>();
    private readonly Dictionary<int, PlayerProgressIcon> _playerIdToIcon = new Dictionary<int, PlayerProgressIcon>();

    public void AddPlayer(int playerId, Color color, bool isMine) {
        var progressIconPrefab = isMine ? LocalPlayerProgressIconPrefab : OtherPlayerProgressIconPrefab;
        var progressIcon = Instantiate(progressIconPrefab, CalculatePosition(0), Quaternion.identity, Container);
        progressIcon.transform.localRotation = Quaternion.identity;
        progressIcon.PlayerId = playerId;
        if (isMine) {
            progressIcon.PositionText.text = string.Empty;
            progressIcon.PositionText.gameObject.SetActive(true);
            // The local icon is scaled by 1.5 and moved last so it draws over the others; other
            // icons go first so they stay underneath.
            progressIcon.transform.localScale = progressIcon.transform.localScale * 1.5f;
            progressIcon.transform.SetAsLastSibling();
        }
        else {
            if (progressIcon.PositionText) {
                progressIcon.PositionText.gameObject.SetActive(false);
            }
            progressIcon.transform.SetAsFirstSibling();
        }
        
        _icons.Add(progressIcon);
        _playerIdToIcon[playerId] = progressIcon;
    }

    /// <summary>
    /// 0 gives Top, 1 gives Bottom and 0.5 the midpoint; Vector3.Lerp clamps values outside 0 to 1.
    /// </summary>
    public Vector3 CalculatePosition(float progress01) {
        return Vector3.Lerp(Top.position, Bottom.position, progress01);
    }

    /// <summary>
    /// The icon is placed in world space and then has its local y and z zeroed, so only its local x
    /// keeps the result. An unknown id throws KeyNotFoundException.
    /// </summary>
    public void UpdateProgress(int playerId, float progress01) {
        _playerIdToIcon[playerId].transform.position = CalculatePosition(progress01);
        Vector3 localPosition = _playerIdToIcon[playerId].transform.localPosition;
        _playerIdToIcon[playerId].transform.localPosition = new Vector3(localPosition.x, 0, 0);
    }

    /// <summary>
    /// Other players' prefabs may lack PositionText, hence the null checks here and in
    /// HidePosition.
    /// </summary>
    public void UpdatePosition(int playerId, int position) {
        var text = _playerIdToIcon[playerId].PositionText;
        if (text) {
            text.text = position.ToString();
        }
    }

    public void HidePosition(int playerId) {
        var text = _playerIdToIcon[playerId].PositionText;
        if (text) {
            text.gameObject.SetActive(false);
        }
    }

    public void Clear() {
        foreach (var icon in _icons) {
            Destroy(icon.gameObject);
        }
        _icons.Clear();
        _playerIdToIcon.Clear();
    }
}
