/*
 * Builds the application save file path inside Unity's persistent data directory.
 */
using UnityEngine;

public static class FilePaths {
	
	public static string ApplicationSaveData()
	{
        return Application.persistentDataPath + "/application/application.data";
	}

}
