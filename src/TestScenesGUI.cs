/*
 * Static table of test scenes, each pairing a display name with a level index, plus lookups over
 * it. Both methods read the shared scenes array, so runtime edits to it change their results.
 */
using System.Collections.Generic;
using UnityEngine;

public static class TestScenesGUI
{
    public static List<string> GetTestSceneNamesAsList()
    {
        List<string> levelNames = new List<string>();
        for (int i = 0; i < scenes.Length; i++)
        {
            levelNames.Add(scenes[i].name);
        }

        return levelNames;
    }

    public static TestScene GetTestScene(int levelIndex)
    {
        for (int i = 0; i < scenes.Length; i++)
        {
            // Returns the first match, so with duplicate indexes later entries are never found; an
            // unknown index yields null.
            if (scenes[i].levelIndex == levelIndex)
            {
                return scenes[i];
            }
        }

        return null;
    }

    public static int startingScene = 0;

    /// <summary>
    /// Entries are listed in index order 0 to 7, but lookup matches levelIndex, not array position.
    /// </summary>
    public static TestScene[] scenes = new TestScene[]
    {
        new TestScene
        {
            name = "Lobby",
            levelIndex = 0,
            show = true,
        },

        new TestScene
        {
            name = "Laboratory-Corridor",
            levelIndex = 1,
            show = true,
        },

        new TestScene
        {
            name = "Laboratory",
            levelIndex = 2,
            show = true,
        },

        new TestScene
        {
            name = "Kitchen-Corridor",
            levelIndex = 3,
            show = true,
        },

        new TestScene
        {
            name = "Kitchen",
            levelIndex = 4,
            show = true,
        },
        
        new TestScene
        {
            name = "TopFloor-Corridor",
            levelIndex = 5,
            show = true,
        },

        new TestScene
        {
            name = "TopFloor",
            levelIndex = 6,
            show = true,
        },

        new TestScene
        {
            name = "Basement",
            levelIndex = 7,
            show = true,
        },
    };

    public class TestScene
    {
        public string name;
        public int levelIndex;
        public bool isProblematicToChangeSceneInEditor;
        /// <summary>
        /// Defaults to true, so scenes built with the parameterless constructor are shown unless
        /// set otherwise.
        /// </summary>
        public bool show = true;

        public TestScene()
        {

        }

        /// <summary>
        /// Copies all four fields, so the copy can be edited without changing the shared entry.
        /// </summary>
        public TestScene(TestScene sceneRef)
        {
            name = sceneRef.name;
            levelIndex = sceneRef.levelIndex;
            show = sceneRef.show;
            isProblematicToChangeSceneInEditor = sceneRef.isProblematicToChangeSceneInEditor;
        }
    }
}
