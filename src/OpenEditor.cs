/*
 * Loads the scene named Editor in Single mode, which unloads every open scene.
 */
using System;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Evrotra.Sonanoka {
	class OpenEditor : MonoBehaviour {
		
		
		
		public void OpenEditorButton()
		{
			//エディターシーンを呼び出す
			SceneManager.LoadScene("Editor", LoadSceneMode.Single);
			
		}
	}
}
