/*
 * Marks its GameObject as a plot whose reserved flag starts true.
 */
using UnityEngine;

public class APIReservedPlot : MonoBehaviour
{
	public bool reserved = true;
}
