/*
 * Hands out six fixed display offsets in random order without repeats until all are taken, then
 * starts a new round. Awake builds one node per offset, each holding its array index and an in-use
 * flag.
 */
using System;
using System.Linq;
using UnityEngine;

namespace Jalriren.Battle.Unit
{
  public class PopNumPositionizer : MonoBehaviour
  {
    
    private class Node
    {
      public int index; // 表示位置の配列の添字
      public bool used; // 表示中かどうか

      public Node( int idx )
      {
        index = idx;
      }
    }

    private Node[] _positionNodes;

    private readonly Vector3[] _positionMesh = new [] 
    {
      new Vector3(-0.7f, 0.5f, 0), // 左下
      new Vector3( 0.7f, 0.5f, 0), // 右下
      new Vector3( 0.7f, 2.2f, 0), // 右上
      new Vector3(-0.7f, 2.2f, 0), // 左上
      new Vector3( 1.1f, 1.35f, 0), // 右
      new Vector3(-1.1f, 1.35f, 0), // 左
    };

    void Awake()
    {
      _positionNodes = new Node[_positionMesh.Length];
      for( var i = 0; i < _positionNodes.Length; ++i )
      {
        _positionNodes[i] = new Node(i);
      }
    }

    public void GetPosition(out Vector3 dst)
    {
      // 使われてないNodeを取得
      var nodes = (from n in _positionNodes where !n.used select n).ToArray();
      // When all six are taken, every flag is cleared and the pick is made from the full set, so
      // the seventh call may repeat any offset.
      if(nodes.Length == 0)
      {
        // もしなかったら、全部戻す
        Array.ForEach(_positionNodes, n => n.used = false );
        nodes = _positionNodes;
      }
      // 配列からランダムで取得
      var idx = UnityEngine.Random.Range( 0, nodes.Length );
      var pickNode = nodes[idx];

      dst = _positionMesh[pickNode.index];
      pickNode.used = true; // 取得した位置は使われているものにしておく
    }
  }
}
