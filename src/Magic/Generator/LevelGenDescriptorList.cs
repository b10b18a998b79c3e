/*
 * Derives from a singleton serialized ScriptableObject base and holds a list of Addressable
 * references to level generation descriptors and a list of level layouts; Awake only runs the base
 * setup.
 */
using System.Collections.Generic;
using Magic.Packages.Serialization;
using UnityEngine;

namespace Magic.Generator
{
	public class LevelGenDescriptorList : SingletonSerializedScriptableObject<LevelGenDescriptorList>
	{
		public List<AssetReferenceLevelGenDescriptor> levelGenDescList;

		[Magic.SceneManagement.SceneManagement("loaded levels cached should be obselete now")]
		private List<LevelGenerationDescriptor> loadedLevels= new List<LevelGenerationDescriptor>();

		public List<LevelLayout> levelLayoutList;


		public override void Awake()
		{
			base.Awake();
		}
	}
}
