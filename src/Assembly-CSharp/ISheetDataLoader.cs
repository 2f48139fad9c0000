/*
 * Loader contract that takes arrays of JSON data and exposes error, flush, discard, post-process
 * and save steps.
 */
using LitJson;

public interface ISheetDataLoader
{
    void Load(JsonData[] data);

    void HadError();

    void FlushData();

    void DiscardUnflushedData();

    void PostProcess();

    void SaveData();
}
