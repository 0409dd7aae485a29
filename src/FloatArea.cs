/*
 * Pushes bodies inside the area upward every quarter second, with the entry and exit signals
 * keeping the two body lists current.
 */
using Godot;
using System;
using System.Collections.Generic;

public partial class FloatArea : Area3D
{
    List<CharacterBody3D> characters=new List<CharacterBody3D>();
    List<RigidBody3D> rigidBodies=new List<RigidBody3D>();
    public override void _Ready()
    {

        // Passing false holds this timer, and so the boost, while the tree is paused.
        GetTree().CreateTimer(0.25,false).Timeout+=Boost;
    }

    void Boost(){
        foreach(CharacterBody3D body in characters){
            // Only falling characters get the boost, so a rising jump is not made higher.
            if(body.Velocity.Y<0){
            body.Velocity=new Vector3(body.Velocity.X,body.Velocity.Y+5f,body.Velocity.Z);
            }
        }
        foreach(RigidBody3D body in rigidBodies){
            // The impulse scales with mass, so every rigid body gains the same 2.55 of upward
            // velocity; for example, mass 4 gives an impulse of 10.2.
            body.ApplyCentralImpulse(Vector3.Up*(body.Mass*2.55f));
        }

        // The boost re-arms its own timer, so it repeats for as long as the node lives.
        GetTree().CreateTimer(0.25,false).Timeout+=Boost;
    }

    private void _on_body_entered(Node body){
        if(body is CharacterBody3D cba){
            characters.Add(cba);
        }
        if(body is RigidBody3D rb){
            rigidBodies.Add(rb);
        }
    }
    private void _on_body_exited(Node body){
        if(body is CharacterBody3D cba && characters.Contains(cba)){
            characters.Remove(cba);
        }
        if(body is RigidBody3D rb && rigidBodies.Contains(rb)){
            rigidBodies.Remove(rb);
        }
    }
}
