/*
 * Maps the current and best levels to one of two fixed status strings, and a tie counts as beaten.
 */
using UnityEngine;

public class GameResultCalculator
{
    public string GetRecordStatus(int currentLevel, int bestLevel)
    {
        if (currentLevel >= bestLevel)
        {
            return "Рекорд побит!";
        }
        else
        {
            return "Рекорд не побит";
        }
    }
}
