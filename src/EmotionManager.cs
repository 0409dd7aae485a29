/*
 * Keeps one point counter per emotion in shared static state and derives a dominant emotion from
 * them. increaseEmotion and resetEmotions both end in findDominant, which picks the highest
 * counter. Only when the winner changes does it refresh the mood texture and the current level's
 * mood filter, then remember the new winner.
 */
using Godot;

public static class EmotionManager
{
	public enum Emotion { None, Happy, Anger, Stress, Love, Zeal }
	public static Emotion domEmotion, prevEmotion;
	public static byte npoints, hpoints, apoints, spoints, lpoints, zpoints;

	public static void increaseEmotion(Emotion e, int amount)
	{
		switch (e)
		{
			case Emotion.None: npoints = add(npoints, amount); break;
			case Emotion.Happy: hpoints = add(hpoints, amount); break;
			case Emotion.Anger: apoints = add(apoints, amount); break;
			case Emotion.Stress: spoints = add(spoints, amount); break;
			case Emotion.Love: lpoints = add(lpoints, amount); break;
			case Emotion.Zeal: zpoints = add(zpoints, amount); break;
		}
		findDominant();
	}

	/// <summary>
	/// Adds in int before casting back, so 250 plus 10 gives 255 and 3 minus 5 gives 0 rather than
	/// wrapping around.
	/// </summary>
	static byte add(byte points, int amount) => (byte)Mathf.Clamp(points + amount, 0, 255);

	public static void findDominant()
	{
		byte[] points = { npoints, hpoints, apoints, spoints, lpoints, zpoints };
		int dom = 0;
		// None keeps a tie only while every counter is empty, so a full emotion beats a full reset.
		for (int i = 1; i < points.Length; i++)
			if (points[i] > points[dom] || (dom == 0 && points[i] == points[0] && points[i] > 0)) dom = i;
		domEmotion = (Emotion)dom;
		if (domEmotion != prevEmotion)
		{
			GameUI.updateMoodTex(domEmotion);
			if ((Engine.GetMainLoop() as SceneTree)?.CurrentScene is levelinit level) level.ResetMoodFilter();
			prevEmotion = domEmotion;
		}
	}

	public static void resetEmotions()
	{
		npoints = hpoints = apoints = spoints = lpoints = zpoints = 0;
		findDominant();
	}
}
