/*
 * Emotion keys for dialog characters; only Default is defined here.
 */
namespace SOLNEVO
{
	public enum CharacterEmotion
	{
		Default,
	}
}
