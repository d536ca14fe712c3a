/*
 * Keeps a newest-first list of recent project folders in PlayerPrefs as a single string joined
 * with '|'. AddProjectToRecents reads the list, puts the new project at the front and writes it
 * back. GetRecents rebuilds a RelayProject from each stored folder, keeps only the valid ones and
 * saves the result again, so the stored string drops entries that are no longer valid.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using BeamNetworking;

public static class RecentProjectsManager
{
    private static string recentProjectsPrefKey = "rcntprjcts";
    private static char recentProjectsStringDelimiter = '|';

    public static void AddProjectToRecents(RelayProject project)
    {
        List<RelayProject> recents = GetRecents();

        // The newest project goes to index 0, so it is written first.
        recents.Insert(0, project);

        SetRecents(recents);
    }

    public static List<RelayProject> GetRecents()
    {
        List<RelayProject> recents = new List<RelayProject>();

        // Returns an empty string when the key is absent, which yields an empty list.
        string recentsString = PlayerPrefs.GetString(recentProjectsPrefKey);

        if (!string.IsNullOrEmpty(recentsString))
        {
            string[] recentsArray = recentsString.Split(recentProjectsStringDelimiter);
            foreach (string value in recentsArray)
            {
                RelayProject project = new RelayProject(value);
                if(project.IsValid)
                {
                    recents.Add(project);
                }
            }
        }

        // Writes back the filtered list, pruning invalid folders from storage on every read.
        SetRecents(recents);

        return recents;
    }

    public static void SetRecents(List<RelayProject> recents)
    {
        List<string> recentsStringList = new List<string>();

        //Add unique values to string 
        foreach (RelayProject project in recents)
        {
            recentsStringList.AddListValue(project.projectFolder, true);
        }

        // Only project folders are stored; every other field is rebuilt from the folder when it is
        // read.
        string recentsString = string.Join(recentProjectsStringDelimiter.ToString(), recentsStringList);

        PlayerPrefs.SetString(recentProjectsPrefKey, recentsString);
    }
}
