/*
 * Plain data holders. ChartFile pairs a difficulty with a path, and ViewItem groups a song's
 * metadata, preview panel and chart files.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Evrotra.Sonanoka {
	public class ChartFile {
		public Difficult Difficult;
		public string Path;
	}
	public class ViewItem {
		//PreView用
		public RectTransform ChartPanel;
		//譜面毎
		public Metadata Metadata;
		public List<ChartFile> Difficult;
	}
}
