/*
 * MonoBehaviour with no methods; its one private flag, bShowUI, starts true.
 */
using UnityEngine;

using ZENLANIX.UI;

public class DebugKey : MonoBehaviour
{
    bool bShowUI = true;
}
