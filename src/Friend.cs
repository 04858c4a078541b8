/*
 * Plain data holder for one friend entry: a string, name, points and place.
 */
using UnityEngine;

public class Friend
{	
	public string str;
	public string name;
	public int points;
	public int place;
}
