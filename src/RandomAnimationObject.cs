/*
 * Pairs an animation name with a percent weight and orders instances by percent, so sorting puts
 * the lowest weight first.
 */
using System;
using UnityEngine;

[Serializable]
public class RandomAnimationObject : IComparable
{
	public string animName;
	public float percent = 0f;

	int IComparable.CompareTo(object obj) {
		RandomAnimationObject ani = (RandomAnimationObject)obj;
		if (this.percent > ani.percent) {
			return 1;
		} else if(this.percent< ani.percent) {
			return -1;
		} else {
			return 0;
		}
	}
}
