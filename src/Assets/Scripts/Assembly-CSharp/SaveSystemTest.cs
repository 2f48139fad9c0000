/*
 * Editor context-menu checks that round-trip a large GameState and TacticsSaveState through
 * GameSerializationUtils. Each check logs the compressed length and whether a marker value
 * survived.
 */
using System;
using UnityEngine;

public class SaveSystemTest : MonoBehaviour {
    [ContextMenu("Test Game State")]
    private void TestGameState() {
        GameState gameState = new GameState();
        // Ten thousand default entries give the serializer a sizeable payload to compress and
        // decompress.
        for(int i = 0; i < 10000; i++) {
            gameState.Employees.Employees.Add(new Employee());
        }
        gameState.Day = 4;
        GameSerializationUtils utils = new GameSerializationUtils();
        byte[] deserialzationBuffer = new byte[10*1024*1024];
        utils.SerializeGameState(gameState, (buffer, length) => {
            Debug.Log("Length: " + length);
            Array.Copy(buffer, deserialzationBuffer, length);
            // Deserialization is started from inside the serialization callback, so the two
            // operations on the one instance never overlap.
            utils.DeserializeGameState(buffer, 0, length, (result) => {
                Debug.Log("Deserialized!");
                // Success is logged only when the marker Day of 4, set before serializing, comes
                // back.
                if(result.Day == 4) {
                    Debug.Log("Success!");
                }
            });
        });
    }

    [ContextMenu("Test Tactics")]
    private void TestTacticsState() {
        TacticsSaveState tacticsState = new TacticsSaveState();
        tacticsState.CameraLimitMaxX = 120;
        for (int i = 0; i < 10000; i++) {
            tacticsState.BloodStains.Add(new BloodStainState());
        }
        
        GameSerializationUtils utils = new GameSerializationUtils();
        byte[] deserialzationBuffer = new byte[10 * 1024 * 1024];
        utils.SerializeTacticsState(tacticsState, (buffer, length) => {
            Debug.Log("Length: " + length);
            Array.Copy(buffer, deserialzationBuffer, length);
            utils.DeserializeTacticsState(buffer, 0, length, (result) => {
                Debug.Log("Deserialized!");
                // The marker CameraLimitMaxX of 120, set before serializing, must come back for
                // success to be logged.
                if (result.CameraLimitMaxX == 120) {
                    Debug.Log("Success!");
                }
            });
        });
    }
}
