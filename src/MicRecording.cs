using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class MicRecording : MonoBehaviour
{
    AudioSource aud;
    string deviceName;
    // Use this for initialization
    IEnumerator Start()
    {
        // Start runs as a coroutine so it can wait here for the user to answer the microphone
        // permission prompt before checking the result.
        yield return Application.RequestUserAuthorization(UserAuthorization.Microphone);
        if (Application.HasUserAuthorization(
                UserAuthorization.Microphone))
        {
            deviceName = string.Empty;
            aud = GetComponent<AudioSource>();
            if (Microphone.devices.GetLength(0) > 0)
            {
                deviceName = Microphone.devices[0];
                Debug.Log(deviceName);
                // Only the first listed device is used. The clip loops over a 10-second buffer at
                // 44100 Hz, so recording never stops on its own: OnDestroy ends it. Playing waits
                // until the microphone has written, so the play head stays behind the write head.
                aud.clip = Microphone.Start(deviceName, true, 10, 44100);
                while (Microphone.GetPosition(deviceName) <= 0)
                    yield return null;
                aud.Play();
            }
            else
            {
                Debug.Log("No Mic found!!");
            }
        }
        else
        {
            Debug.Log(
                "User authorization.Microphone failed");
        }
    }
    // Update is called once per frame
    void Update()
    {

    }

    void FixedUpdate()
    {

    }

    void OnDestroy()
    {
        Microphone.End(deviceName);
    }


}
