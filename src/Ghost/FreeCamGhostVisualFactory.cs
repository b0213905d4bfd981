/*
 * Builds the figure that represents a player in free-cam ghost form, looking the player up by
 * Photon actor number. If that player's avatar and visuals exist, the visuals are cloned under the
 * given parent and passed through FreeCamGhostVisualBuilder. The clone then gets a talk animation
 * and a floating name tag. Otherwise, a collider-free sphere-and-capsule figure is made instead.
 * The usedFallback flag reports which path ran.
 */
using Photon.Pun;
using TMPro;
using UnityEngine;

namespace AdvancedFreeCam.Ghost
{
    internal static class FreeCamGhostVisualFactory
    {
        internal static GameObject CreateDefault(
            Transform parent,
            int actorNumber,
            out bool usedFallback
        )
        {
            // The match is made through the avatar's PhotonView owner, not through any list index.
            PlayerAvatar? avatar = FindPlayerAvatarByActorNumber(actorNumber);

            if (avatar == null || avatar.playerAvatarVisuals == null)
            {
                usedFallback = true;
                return CreateFallbackVisual(parent);
            }

            GameObject source = avatar.playerAvatarVisuals.gameObject;
            GameObject clone = UnityEngine.Object.Instantiate(source);

            // Putting the actor number in the name keeps clones of different players
            // distinguishable.
            clone.name = $"{source.name}_FreeCamGhost_{actorNumber}";

            // Passing false for worldPositionStays and then zeroing the local pose places the
            // clone exactly at the parent's origin.
            clone.transform.SetParent(parent, false);
            clone.transform.localPosition = Vector3.zero;
            clone.transform.localRotation = Quaternion.identity;

            // Talk and name-tag components are added after preparation. PrepareCloneAsGhost
            // disables every MonoBehaviour present at that point, and components added afterwards
            // stay enabled.
            FreeCamGhostVisualBuilder.PrepareCloneAsGhost(clone);
            TryAttachTalkAnimation(clone, avatar);
            TryAttachNameTag(clone, avatar);

            usedFallback = false;
            return clone;
        }

        internal static PlayerAvatar? FindPlayerAvatarByActorNumber(int actorNumber)
        {
            if (GameDirector.instance == null)
            {
                return null;
            }

            // The first avatar whose PhotonView owner has this actor number wins. Null entries,
            // and avatars without a view or owner, are skipped. The result is null when
            // GameDirector is missing or nothing matches.
            foreach (PlayerAvatar avatar in GameDirector.instance.PlayerList)
            {
                if (avatar == null)
                {
                    continue;
                }

                PhotonView photonView = avatar.GetComponent<PhotonView>();

                if (photonView == null)
                {
                    continue;
                }

                if (photonView.Owner is null)
                {
                    continue;
                }

                if (photonView.Owner.ActorNumber == actorNumber)
                {
                    return avatar;
                }
            }

            return null;
        }

        private static GameObject CreateFallbackVisual(Transform parent)
        {
            GameObject root = new GameObject("GhostFallbackVisual");
            root.transform.SetParent(parent, false);

            GameObject head = GameObject.CreatePrimitive(PrimitiveType.Sphere);
            head.name = "Head";
            head.transform.SetParent(root.transform, false);
            head.transform.localPosition = new Vector3(0.0f, 1.4f, 0.0f);
            head.transform.localScale = new Vector3(0.35f, 0.35f, 0.35f);

            GameObject body = GameObject.CreatePrimitive(PrimitiveType.Capsule);
            body.name = "Body";
            body.transform.SetParent(root.transform, false);
            // The default capsule is 2 units tall, so a y scale of 0.75 makes it 1.5 units tall.
            // Centred at 0.75, it spans 0 to 1.5 above the parent. The 0.35-wide head at 1.4
            // overlaps its top.
            body.transform.localPosition = new Vector3(0.0f, 0.75f, 0.0f);
            body.transform.localScale = new Vector3(0.7f, 0.75f, 0.5f);

            // CreatePrimitive attaches a collider to each primitive. Each collider is destroyed so
            // the figure has no collision, and Destroy takes effect at the end of the frame.
            RemoveCollider(head);
            RemoveCollider(body);

            return root;
        }

        private static void RemoveCollider(GameObject obj)
        {
            Collider collider = obj.GetComponent<Collider>();

            if (collider != null)
            {
                UnityEngine.Object.Destroy(collider);
            }
        }

        private static void TryAttachTalkAnimation(GameObject clone, PlayerAvatar avatar)
        {
            if (clone == null || avatar == null)
            {
                return;
            }

            // The search runs on the clone, so the mouth transform being rotated belongs to the
            // clone. The live avatar is passed to Initialize separately.
            PlayerAvatarTalkAnimation? source =
                clone.GetComponentInChildren<PlayerAvatarTalkAnimation>(true);

            if (source == null)
            {
                AdvancedFreeCam.Logger.LogWarning(
                    "[Ghost] PlayerAvatarTalkAnimation が見つかりません。口パクを付けられません。"
                );
                return;
            }

            if (source.objectToRotate == null)
            {
                AdvancedFreeCam.Logger.LogWarning(
                    "[Ghost] objectToRotate が null です。口パクを付けられません。"
                );
                return;
            }

            FreeCamGhostTalkAnimation talk =
                clone.AddComponent<FreeCamGhostTalkAnimation>();

            talk.Initialize(
                avatar,
                source.objectToRotate.transform,
                source.rotationMaxAngle
            );
        }
        private static void TryAttachNameTag(GameObject clone, PlayerAvatar avatar)
        {
            if (clone == null || avatar == null)
            {
                return;
            }

            string playerName = avatar.playerName;

            // Empty or whitespace-only names are shown as "Unknown".
            if (string.IsNullOrWhiteSpace(playerName))
            {
                playerName = "Unknown";
            }

            Transform? headAnchor = FindHeadAnchor(clone);

            if (headAnchor == null)
            {
                headAnchor = clone.transform;
            }

            Vector3 offset = new Vector3(
                0.0f,
                0.55f,
                0.0f
            );

            GameObject tagObject = new GameObject("GhostNameTag");
            tagObject.transform.SetParent(clone.transform, false);
            // The position is set in world space after parenting, so the tag starts 0.55 units
            // above the anchor whatever the clone's local transform is.
            tagObject.transform.position = headAnchor.position + offset;

            TextMeshPro text = tagObject.AddComponent<TextMeshPro>();

            text.text = playerName;

            // The font is chosen using the name text. If nothing resolves, the component's own
            // font is left unchanged and a warning is logged.
            TMP_FontAsset resolvedFont =
                FreeCamGhostFontResolver.Resolve(playerName);

            if (resolvedFont != null)
            {
                text.font = resolvedFont;
            }
            else
            {
                AdvancedFreeCam.Logger.LogWarning(
                    "[Ghost] No game font available for the name tag."
                );
            }

            text.fontSize = 1.2f;
            text.alignment = TextAlignmentOptions.Center;
            text.color = Color.white;
            text.outlineWidth = 0.2f;
            // The name stays on one line, and with raycastTarget off the text does not receive
            // raycasts.
            text.enableWordWrapping = false;
            text.raycastTarget = false;

            FreeCamGhostNameTag nameTag =
                tagObject.AddComponent<FreeCamGhostNameTag>();

            // The anchor and offset are passed on so the tag component keeps the same reference
            // the initial placement used.
            nameTag.Initialize(
                headAnchor,
                offset
            );
        }

        /// <summary>
        /// Returns the first transform whose lower-cased name contains "head", "helmet" or "neck",
        /// searching in GetComponentsInChildren order, which starts at the clone root. For example,
        /// "Neck_Bone" matches. If no name matches, it falls back to the clone root.
        /// </summary>
        private static Transform? FindHeadAnchor(GameObject clone)
        {
            Transform[] transforms =
                clone.GetComponentsInChildren<Transform>(true);

            foreach (Transform child in transforms)
            {
                string name = child.name.ToLowerInvariant();

                if (name.Contains("head") ||
                    name.Contains("helmet") ||
                    name.Contains("neck"))
                {
                    return child;
                }
            }

            return clone.transform;
        }
    }
}
