/*
 * Each LateUpdate moves this object to the average position of all present players, keeping its
 * own z: players at (0,0) and (4,2) give (2,1), and with no players it stays put.
 */
using UnityEngine;

public class PositionBetweenCharacters : MonoBehaviour
{
    private void LateUpdate()
    {
        Vector3 newPos = Vector3.zero;
        int amountOfPlayers = 0;

        PlayerActionManager[] players = PlayerActionManager.GetPlayers();
        for (int i = 0; i < players.Length; ++i)
        {
            if (players[i] == null)
            {
                continue;
            }

            ++amountOfPlayers;
            newPos += players[i].transform.position;
        }

        if (amountOfPlayers > 0)
        {
            newPos = (newPos / amountOfPlayers);
            newPos.z = transform.position.z;
            transform.position = newPos;
        }
    }
}
