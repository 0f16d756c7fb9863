using System;
using System.Collections.Generic;
using SFML.Graphics;
using SFML.System;

namespace TALBETRA.UI.Editor
{
    /// <summary>
    /// A round node in a navigation network. Links are undirected: each connected pair lists the
    /// other in Connections.
    /// </summary>
    class EditorNavNode : CircleShape
    {
        public List<EditorNavNode> Connections = new List<EditorNavNode>();

        /**
         * Create a new node on a network
         * Optional Args:
         *      pos - position of this node
         *      radius - radius of this node
        */
        public EditorNavNode(Vector2f pos = new Vector2f(), int radius = 10) : base(radius)
        {
            this.Position = pos;
            // Centring the origin makes Position the centre of the circle rather than its top-left
            // corner.
            this.Origin = new Vector2f(this.Radius, this.Radius);

            this.FillColor = new Color(255, 255, 255, 180);
            this.OutlineColor = new Color(0, 0, 0, 180);
            this.OutlineThickness = 6f;
        }

        /**
         * Connect this node to another
         * Required Args:
         *      node - the node to connect to
        */
        public void ConnectTo(EditorNavNode node)
        {
            // Both sides are checked separately, so a link that is only half present gets
            // completed and no duplicates are added. Connecting a node to itself adds it only
            // once.
            if(this.Connections.IndexOf(node) == -1)
                this.Connections.Add(node);

            if(node.Connections.IndexOf(this) == -1)
                node.Connections.Add(this);
        }

        /**
         * Connect this node to multiple others
         * Required Args:
         *      nodes - the nodes to connect to
        */
        public void ConnectTo(params EditorNavNode[] nodes)
        {
            foreach(EditorNavNode node in nodes)
                this.ConnectTo(node);
        }

        /**
         * Disconnect this node from another
         * Required Args:
         *      node - the node to disconnect from
        */
        public void DisconnectFrom(EditorNavNode node)
        {
            // Both sides are removed, so the link stays symmetric. Nodes that are not connected
            // are left unchanged.
            if(this.Connections.IndexOf(node) != -1)
                this.Connections.Remove(node);

            if(node.Connections.IndexOf(this) != -1)
                node.Connections.Remove(this);
        }

        /**
         * Disconnect this node to multiple others
         * Required Args:
         *      nodes - the nodes to disconnect from
        */
        public void DisconnectFrom(params EditorNavNode[] nodes)
        {
            foreach(EditorNavNode node in nodes)
                this.DisconnectFrom(node);
        }
        
        /**
         * Check if this node is connected to another
         * Required Args:
         *      node - the node to check connection with
         * Returns - bool true if connected, false if not
        */
        public bool ConnectedTo(EditorNavNode node)
        {
            // Checks only this side. That gives the right answer as long as Connections is changed
            // only through ConnectTo and DisconnectFrom, which keep both sides in step.
            return (this.Connections.IndexOf(node) != -1);
        }
    }
}
