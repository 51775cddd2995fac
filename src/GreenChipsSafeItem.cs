/*
 * Holds the Safe for one exchange button, so its click handler knows which safe to trade.
 */
using UnityEngine;

public class GreenChipsSafeItem : MonoBehaviour
{
  public Safe safe;
}
