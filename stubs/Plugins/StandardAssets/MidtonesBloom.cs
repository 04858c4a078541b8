// Stand-in for Unity Standard Assets' MidtonesBloom camera effect: src only looks it up and removes it.
using UnityEngine;

public class MidtonesBloom : MonoBehaviour
{
}
