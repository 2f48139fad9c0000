using System.Collections;
using UnityEngine;

// An asset loading from a bundle; yield on it to wait for the asset.
public class AssetBundleLoadAssetOperation : IEnumerator
{
	private readonly AssetBundleRequest request;

	public AssetBundleLoadAssetOperation(AssetBundleRequest request)
	{
		this.request = request;
	}

	public Object asset
	{
		get { return request == null ? null : request.asset; }
	}

	public object Current
	{
		get { return null; }
	}

	public bool IsDone()
	{
		return request == null || request.isDone;
	}

	public bool MoveNext()
	{
		return !IsDone();
	}

	public void Reset()
	{
	}
}
