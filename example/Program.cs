// The start: a console program that does the engine's part and no more. It builds the scenes
// (RelayScenes), plays the user's presses, runs the frames and prints the engine's log.
//   local                       presses the start page's local session button
//   connect ADDRESS PORT ROOM   starts the relay stand-in at the example's own setting, puts ADDRESS
//                               and PORT into the launcher, presses Connect, then creates ROOM
using System;
using BeamNetworking;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;

public static class Program
{
    public static int Main(string[] args)
    {
        if (args.Length == 0 || args[0] != "local" && (args[0] != "connect" || args.Length < 4))
        {
            Console.WriteLine("usage: local | connect ADDRESS PORT ROOM");
            return 2;
        }

        RelayScenes.debugging = true;
        RelayScenes.Start();
        Engine.Run(2);

        if (args[0] == "local")
        {
            RelayScenes.Press("/Launcher/StartPage/LocalSessionButton");
        }
        else
        {
            RelayServer.Start(RelayScenes.RelayAddress, RelayScenes.RelayPort);
            NetworkLauncher.instance.userID = "Example User";
            NetworkLauncher.instance.serverAddress = args[1];
            NetworkLauncher.instance.port = int.Parse(args[2]);
            RelayScenes.Press("/Launcher/StartPage/ConnectButton");

            for (int i = 0; i < 100 && !NetworkLauncher.instance.joinRoomPage.gameObject.activeSelf; i++)
            {
                Engine.Step();
            }
            if (NetworkLauncher.instance.joinRoomPage.gameObject.activeSelf)
            {
                Engine.Run(2);
                GameObject.Find("/Launcher/JoinRoomPage/CreateRoomPage/RoomName").GetComponent<TMP_InputField>().Type(args[3]);
                RelayScenes.Press("/Launcher/JoinRoomPage/CreateRoomPage/CreateButton");
            }
        }

        // A few seconds of frames, then the example ends by itself.
        Engine.RunSeconds(3f);

        NetworkUser user = NetworkUser.localUserInstance;
        Console.WriteLine("Scene: " + SceneManager.GetActiveScene().name + ", room: " + (BeamNetwork.InRoom ? BeamNetwork.CurrentRoom.Name : "none")
            + ", local user: " + (user != null ? user.name : "none") + ", feedback: \"" + NetworkLauncher.instance?.feedbackText.text + "\"");

        return user != null ? 0 : 1;
    }
}
