/*
 * Shares a texture through the device share sheet, with subject and text looked up by locale key,
 * so a missing key shows the key itself. A null texture reports Failed to the callback without
 * opening the sheet; otherwise the callback gets whatever result the sheet reports.
 */
using System;
using NativeShare;
using UnityEngine;

/// <summary>
/// 기기 공유 시트로 이미지와 문구(로케일 키)를 공유한다.
/// </summary>
public class NativeShareManager : Singleton<NativeShareManager>
{
	private const string SHARE_FILE_NAME = "share.png";

	public void ShareTexture(Action<SharingResult> onResult, Texture2D texture, string titleKey, string descKey)
	{
		if (texture == null)
		{
			if (onResult != null) onResult(SharingResult.Failed);
			return;
		}
		new ShareSheet()
			.AddFile(texture, SHARE_FILE_NAME)
			.SetSubject(Singleton<LocaleManager>.Instance.GetStr(titleKey))
			.SetText(Singleton<LocaleManager>.Instance.GetStr(descKey))
			.SetCallback(onResult)
			.Share();
	}
}
