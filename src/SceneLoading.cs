/*
 * Starts loading the scene named in scene asynchronously when the object starts, then waits one
 * frame at a time until the load finishes.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class SceneLoading : MonoBehaviour
{
    public Text loadingText;
    public string scene;
	IEnumerator Start()
	{           
        yield return LoadLevelWithProgress(scene);
    }
    IEnumerator LoadLevelWithProgress(string level)
    {       
        AsyncOperation async = SceneManager.LoadSceneAsync(level);
        // Yielding null resumes the coroutine each frame until isDone turns true.
        while (!async.isDone)
        {           
            yield return null;
        }
    }   
}
