// Stand-in for Oculus Platform's VoipAudioSourceHiLevel: one peer's voice; holds its AudioSource, plays nothing.
using UnityEngine;

public class VoipAudioSourceHiLevel : MonoBehaviour
{
	public ulong senderID;
	public AudioSource audioSource;
	void Awake() { audioSource = gameObject.AddComponent<AudioSource>(); }
}
