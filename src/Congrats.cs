/*
 * Shows the assigned object only when the local date is 16 March, and hides it on every other day.
 */
using UnityEngine;

public class Congrats : MonoBehaviour
{
    [SerializeField]
    GameObject toActivate;

    void Awake()
    {
        if (System.DateTime.Today.Month == 3 && System.DateTime.Today.Day == 16)
        {
            toActivate.SetActive(true);
        }
        else
        {
            toActivate.SetActive(false);
        }
    }
}
