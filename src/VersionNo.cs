using UnityEngine;
using System;

public class VersionNo : MonoBehaviour {
	public static string _v;
	public static int _m, _d, _y;

	public string version;
	public int month, day, year;
	public bool master; // Is this the primary version manager/display (MenuUI) or just a copy from elsewhere (like the Paused Canvas)

	/// <summary>
	/// Awake runs before any Start, so copies read the values the master has already set.
	/// </summary>
	void Awake() {
		if(master) {
			_v = version;
			_m = month;
			_d = day;
			_y = year;
		}
	}

	void Start() {
		if(GetComponent<GUIText>()) GetComponent<GUIText>().text = string.Format("V {0} ({3}-{1}-{2})\n©2014-{4} telvilor CO", _v, _m, _d, _y, Mathf.Max(2016, DateTime.Now.Year));
	}
}
