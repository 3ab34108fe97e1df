/*
 * Plain data holder for one friend's marker: user data, quads, material, image batch and level
 * position.
 */
using UnityEngine;

public class CEdgeStalkFriend  {

    public CUserData m_UserData;
    public UIQuadObject m_FriendBackground;
    public UIQuadObject m_FriendPicture;

    public int m_LevelPosition;

    public Material m_FriendMaterial;

    public fenrolio.CQuadBatch m_FriendImageQuad;
}
